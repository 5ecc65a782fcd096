    /*
     * Sorts a product list in place with heap sort, ranking each product by the length of the
     * input string divided by the length of its cn_py. Sort builds a heap over the whole list. It
     * then repeatedly swaps the root to the end and re-heapifies the shrinking front range. The
     * same list object is returned.
     */
    using System.Collections.Generic;
    using Ride.module.product.model;

    namespace Ride.util
    {
        public class HeapSortWay
        {
            public static List<Product> Sort(List<Product> array, string input)
            {
                var n = array.Count;

                // 构建最大堆
                BuildMaxHeap(array, n, input);

                // 从最后一个元素开始逐步进行堆调整和交换操作
                for (var i = n - 1; i > 0; i--)
                {
                    // Moves the current root behind the unsorted range; Heapify then only looks at
                    // the first i elements.
                    Swap(array, 0, i);
                    Heapify(array, i, 0, input);
                }

                return array;
            }

            private static void BuildMaxHeap(IList<Product> array, int n, string input)
            {
                // n / 2 - 1 is the last index that has a child; for example, n = 5 starts at index
                // 1 and then index 0.
                for (var i = n / 2 - 1; i >= 0; i--)
                {
                    Heapify(array, n, i, input);
                }
            }

            private static void Heapify(IList<Product> array, int n, int i, string input)
            {
                while (true)
                {
                    // 找到最大元素和其下标
                    var largest = i;
                    var left = 2 * i + 1;
                    var right = 2 * i + 2;
                    var input_length = input.Length;

                    // A child wins when its integer quotient is smaller. For example, with an
                    // input of length 2, a child cn_py of length 3 gives 0 and a parent of length
                    // 1 gives 2, so the child moves up. Lengths of 3 and 5 both give 0 and count
                    // as equal. Both NotEmpty checks come before the division. If either side's
                    // cn_py is empty, no comparison is made and that pair is left as it is.
                    if (left < n && array[left].cn_py.NotEmpty() && array[largest].cn_py.NotEmpty() &&
                        input_length / array[left].cn_py.Length < input_length / array[largest].cn_py.Length)
                    {
                        largest = left;
                    }

                    if (right < n && array[right].cn_py.NotEmpty() && array[largest].cn_py.NotEmpty() &&
                        input_length / array[right].cn_py.Length < input_length / array[largest].cn_py.Length)
                    {
                        largest = right;
                    }

                    // 如果最大元素不是当前节点，则交换两者
                    if (largest != i)
                    {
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
