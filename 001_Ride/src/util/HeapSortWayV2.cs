    /*
     * Sorts products in place with heap sort, choosing the key through isPositive. Value 1
     * compares prices trimmed to two decimals in a max-heap and ends ascending by price. Value 3
     * compares create_time parsed as a long in a min-heap and ends with the largest value first.
     * Sort builds the heap, then repeatedly swaps the root to the end and re-heapifies the front
     * range.
     */
    using System;
    using System.Collections.Generic;
    using Ride.module.product.model;

    namespace Ride.util
    {
        public class HeapSortWayV2
        {
            public static List<Product> Sort(List<Product> array, int isPositive = 1)
            {
                // A null or empty list is returned as it came in, with no work done.
                if (array == null || array.Count <= 0) return array;
                var n = array.Count;

                // 构建最大堆
                BuildMaxHeap(array, n, isPositive);

                // 从最后一个元素开始逐步进行堆调整和交换操作
                for (var i = n - 1; i > 0; i--)
                {
                    Swap(array, 0, i);
                    Heapify(array, i, 0, isPositive);
                }

                return array;
            }

            private static void BuildMaxHeap(IList<Product> array, int n, int isPositive = 1)
            {
                for (var i = n / 2 - 1; i >= 0; i--)
                {
                    Heapify(array, n, i, isPositive);
                }
            }

            private static void Heapify(IList<Product> array, int n, int i, int isPositive = 1)
            {
                while (true)
                {
                    // 找到最大元素和其下标
                    var largest = i;
                    var left = 2 * i + 1;
                    var right = 2 * i + 2;

                    // Any isPositive other than 1, 2 or 3 matches no case, so Heapify never moves
                    // anything. Sort's swaps alone then rotate the list one place left: for
                    // example, [a,b,c,d] becomes [b,c,d,a].
                    switch (isPositive)
                    {
                        case 2:
                            // Comparison is on the price trimmed to two decimals; "<" makes a
                            // min-heap, so this case sorts descending by price.
                            if (left < n && array[left].price.Trim(2) < array[largest].price.Trim(2))
                            {
                                largest = left;
                            }

                            if (right < n && array[right].price.Trim(2) < array[largest].price.Trim(2))
                            {
                                largest = right;
                            }

                            break;
                        case 1:
                            // The ">" makes a max-heap. Each pass moves the highest price to the
                            // end, so prices [5, 2, 9] come out as [2, 5, 9].
                            if (left < n && array[left].price.Trim(2) > array[largest].price.Trim(2))
                            {
                                largest = left;
                            }

                            if (right < n && array[right].price.Trim(2) > array[largest].price.Trim(2))
                            {
                                largest = right;
                            }

                            break;
                        case 3:
                            // The "<" builds a min-heap on the parsed create_time. The smallest
                            // value goes to the end first, so the list ends in descending
                            // create_time order.
                            if (left < n && DecimalUtils.ParseLong(array[left]?.create_time) < DecimalUtils.ParseLong(array[largest]?.create_time))
                            {
                                largest = left;
                            }

                            if (right < n && DecimalUtils.ParseLong(array[right]?.create_time) < DecimalUtils.ParseLong(array[largest]?.create_time))
                            {
                                largest = right;
                            }

                            break;
                    }

                    // 如果最大元素不是当前节点，则交换两者
                    if (largest != i)
                    {
                        // After a swap, the loop continues at the child position, because the
                        // moved-down element may still be out of order further down.
                        Swap(array, i, largest);
                        i = largest; // 继续对被交换的子树进行堆调整
                    }
                    else
                    {
                        break;
                    }
                }
            }

            private static void Swap(IList<Product> array, int i, int j)
            {
                var temp = array[i];
                array[i] = array[j];
                array[j] = temp;
            }
        }
    }
