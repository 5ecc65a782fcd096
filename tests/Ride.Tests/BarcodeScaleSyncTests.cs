/*
 * Checks the per-brand scale importers by calling each one directly with hand-built SyncScale and
 * SyncProduct values, then reading what it left behind: files under the working or base directory,
 * or lines received by TcpScale. Where a vendor library is absent, the importer is expected to
 * throw DllNotFoundException, and the files are read afterwards. Toledo tests run inside
 * InTempDirectory because ToledoApi and ToledoFile both work relative to the current directory.
 * That directory is process-wide, so it is always put back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using Ride.module.product.model;
using Ride.sync_scale;
using Xunit;

namespace Ride.Tests
{
    /// <summary>
    /// Sending weighed goods to barcode scales, one importer per brand as SycnScaleApi.Imort calls it
    /// with the list it fetched. What is checked is what each importer builds before the vendor
    /// library runs: the Toledo XML files, the Aclas PLU file and the Digi CSV (the library or
    /// cmd.exe then fails under Mono), and the Dahua records sent over TCP to a listener on
    /// 127.0.0.1:4001 that answers as the scale acknowledges a record ("0w" + PLU slot).
    /// Paths are joined with the code's own backslashes, so on Linux they are plain file names.
    /// </summary>
    public class BarcodeScaleSyncTests
    {
        /// <summary>
        /// Returns a fresh object on each call, so tests can edit their own copy. The asserts show
        /// what Apple's empty PLU leads to: Toledo and Aclas derive 123 from barcode 2000123, while
        /// Digi and Dahua leave it out.
        /// </summary>
        private static SyncProduct Apple() => new SyncProduct
        {
            bar_code = "2000123", name = "苹果", plu = "", price = "6.00", unit_name = "斤", qgp = "7"
        };

        /// <summary>
        /// Pork has its own PLU 45, a kg unit and an empty qgp. It is the counterpart to Apple's 斤
        /// unit and qgp 7 in every importer's output.
        /// </summary>
        private static SyncProduct Pork() => new SyncProduct
        {
            bar_code = "2100456", name = "猪肉", plu = "45", price = "30.00", unit_name = "kg", qgp = ""
        };

        [Fact]
        public void ToledoGetsTheScaleAndOneItemPerProductAsXmlFiles()
        {
            InTempDirectory(() =>
            {
                // Imort turns the type "托利多RL00" into model "RL00".
                var scale = new SyncScale { id = "7", ip = "127.0.0.1:3005", type = "托利多RL00", model = "RL00" };

                // importProduct is expected to throw only after writing its XML files, which are
                // then read below.
                Assert.Throws<DllNotFoundException>(() =>
                    new ToledoApi().importProduct(scale, new List<SyncProduct> { Apple(), Pork() }));

                var device = ToledoFile("device");
                Assert.Equal("RL00", device.SelectSingleNode("//ScaleType").InnerText);
                Assert.Equal("127.0.0.1", device.SelectSingleNode("//NetworkParams/@Address").Value);
                Assert.Equal("3005", device.SelectSingleNode("//NetworkParams/@Port").Value);
                var items = ToledoFile("plu").SelectNodes("//Item").Cast<XmlNode>().ToList();
                Assert.Equal(2, items.Count);
                var apple = items[0];
                // With an empty PLU, the Toledo item's PLU is expected as 123, taken from the tail
                // of barcode 2000123; Pork keeps its own 45.
                Assert.Equal("123", apple["PLU"].InnerText);
                Assert.Equal("2000123", apple.SelectSingleNode("AlternativeItemIDs/AlternativeItemID").InnerText);
                Assert.Equal("苹果", apple.SelectSingleNode("Descriptions/Description[@Type='ItemName']").InnerText);
                var price = apple.SelectSingleNode("ItemPrices/ItemPrice");
                // The unit 斤 maps to UnitOfMeasureCode 500g and kg maps to KGM. The price text
                // stays as given.
                Assert.Equal("500g", price.Attributes["UnitOfMeasureCode"].Value);
                Assert.Equal("6.00", price.InnerText);
                var sellBy = apple.SelectSingleNode("Dates/DateOffset[@Type='SellBy']");
                // A non-empty qgp enables the SellBy date and carries its value. Pork's empty qgp
                // gives PrintEnabled false.
                Assert.Equal("true", sellBy.Attributes["PrintEnabled"].Value);
                Assert.Equal("7", sellBy.InnerText);
                Assert.Equal("45", items[1]["PLU"].InnerText);
                Assert.Equal("KGM", items[1].SelectSingleNode("ItemPrices/ItemPrice/@UnitOfMeasureCode").Value);
                Assert.Equal("false", items[1].SelectSingleNode("Dates/DateOffset[@Type='SellBy']/@PrintEnabled").Value);
            });
        }

        [Fact]
        public void ToledoTakesThePromotionPriceOnlyInsideItsWindowAndRefusesCodesNotSevenLong()
        {
            InTempDirectory(() =>
            {
                var scale = new SyncScale { id = "7", ip = "127.0.0.1", model = "bPlus" };
                // The times are set relative to now in yyyy-MM-dd HH:mm:ss form, so the check
                // holds whenever it runs. Apple's window spans now, and Pork's ended a day ago.
                var now = DateTime.Now;
                var onSale = Apple();
                onSale.promotion_price = "5.00";
                onSale.promotion_start_time = now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss");
                onSale.promotion_end_time = now.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss");
                var ended = Pork();
                ended.promotion_price = "20.00";
                ended.promotion_start_time = now.AddDays(-3).ToString("yyyy-MM-dd HH:mm:ss");
                ended.promotion_end_time = now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss");

                Assert.Throws<DllNotFoundException>(() =>
                    new ToledoApi().importProduct(scale, new List<SyncProduct> { onSale, ended }));
                var prices = ToledoFile("plu").SelectNodes("//Item/ItemPrices/ItemPrice").Cast<XmlNode>();
                // Inside its window, Apple's 5.00 replaces 6.00. Pork's ended window leaves 30.00.
                Assert.Equal(new[] { "5.00", "30.00" }, prices.Select(p => p.InnerText));

                var longCode = Pork();
                // The 8-digit barcode fails the whole import with the product's name in the
                // message, even though the Apple listed before it is valid.
                longCode.bar_code = "21004567";
                var e = Assert.Throws<Exception>(() =>
                    new ToledoApi().importProduct(scale, new List<SyncProduct> { Apple(), longCode }));
                Assert.Equal("猪肉条码数据格式错误", e.Message);
                var noModel = new SyncScale { id = "7", ip = "127.0.0.1", model = "" };
                e = Assert.Throws<Exception>(() => new ToledoApi().importProduct(noModel, new List<SyncProduct> { Apple() }));
                Assert.Equal("托利多电子秤型号不能为空", e.Message);
            });
        }

        [Fact]
        public void AclasGetsATabSeparatedPluFileWithPerKgPrices()
        {
            var scale = new SyncScale { id = "t1", ip = "127.0.0.1", type = "顶尖" };
            // Aclas writes under the base directory in a folder named aclas_ plus the scale id, so
            // id t1 gives aclas_t1.
            var dir = AppDomain.CurrentDomain.BaseDirectory + "sync_scale\\extend\\aclas_t1";
            var notANumber = Pork();
            // The non-numeric PLU P1 drops that product from the file, while the later Pork with
            // PLU 45 still appears.
            notANumber.plu = "P1";
            try
            {
                Assert.Throws<DllNotFoundException>(() =>
                    new AclasApi().importProduct(scale, new List<SyncProduct> { Apple(), notANumber, Pork() }));

                // Each row holds the PLU, the last five barcode digits, the first two barcode
                // digits (20 or 21), the name, the price per kg, unit 4 and qgp. Apple's 6.00 per
                // 斤 becomes 12.00, and Pork's empty qgp becomes 0.
                Assert.Equal(new[]
                {
                    "ID\tItemCode\tDepartmentID\tName1\tPrice\tUnitID\tFreshnessDate",
                    "123\t00123\t20\t苹果\t12.00\t4\t7",
                    "45\t00456\t21\t猪肉\t30.00\t4\t0",
                }, File.ReadAllLines(dir + "\\plu.txt"));
            }
            finally
            {
                // Both clean-ups are needed: with backslash paths the file may be a plain file
                // name beside dir rather than inside it, and Directory.Delete is skipped when dir
                // does not exist.
                File.Delete(dir + "\\plu.txt");
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void DigiGetsACsvOfTheItemsItCanTake()
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory + @"sync_scale\extend\sg";
            Directory.CreateDirectory(dir); // shipped with the program: the digicon tool and its template
            // Five products probe the filters: apple has PLU 1 and qgp 1200, noPlu has an empty
            // PLU, longCode has an 8-digit barcode, tooDear is priced 10 per 克, and pork has the
            // non-numeric qgp 三天. Only apple and pork reach the CSV.
            var apple = Apple();
            apple.plu = "1";
            apple.qgp = "1200";
            var pork = Pork();
            pork.qgp = "三天";
            var noPlu = Apple();
            var longCode = Pork();
            longCode.bar_code = "21004567";
            var tooDear = Pork();
            tooDear.unit_name = "克";
            tooDear.price = "10";
            try
            {
                var api = new SgApi(new List<SyncScale> { new SyncScale { id = "s1", ip = "127.0.0.1", model = "sm110" } },
                    new List<SyncProduct> { apple, noPlu, longCode, tooDear, pork });
                Assert.ThrowsAny<Exception>(() => api.import()); // runs cmd.exe next

                // Prices appear per kg without decimals (12 from 6.00 per 斤, and 30). Apple's qgp
                // 1200 appears as 999, and Pork's 三天 leaves that field empty. The department is
                // again the first two barcode digits.
                Assert.Equal(
                    "1,00123,苹果,,,,12,0,20,5,999,,0,17,997,,,,,,,,,,,,,,1,EAN\r\n" +
                    "45,00456,猪肉,,,,30,0,21,5,,,0,17,997,,,,,,,,,,,,,,1,EAN\r\n",
                    File.ReadAllText(dir + "/plu_import.csv", Encoding.GetEncoding("gbk")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void DahuaGetsOneRecordPerProductAndCountsTheAcknowledgedOnes()
        {
            var apple = Apple();
            apple.plu = "1";
            apple.name = "Apple";
            // Only a record for PLU slot 0001, which comes from plu 1, is acknowledged; anything
            // else gets no reply and the connection is closed.
            using (var scale = new TcpScale(record => record.StartsWith("!0W0001") ? "0w0001\r\n" : null))
            {
                var result = DhApi.importProduct(new SyncScale { ip = "127.0.0.1" }, new List<SyncProduct> { apple });

                // In this record, A is followed by the barcode's last six digits and B by the
                // per-kg price in cents (6.00 per 斤 gives 01200). D is followed by qgp padded to
                // three digits, and E by the barcode's first two digits.
                Assert.Equal("!0W0001A000123B01200C0D007E20F00000G0H0333038003800376036900I00J", Assert.Single(scale.Records));
                // The single acknowledged record counts as the only success, with no failures.
                Assert.Equal(1, result.succCount);
                Assert.Equal(0, result.failCount);
            }
        }

        [Fact]
        public void DahuaUsesTheLastFourPluDigitsAndReportsEachMissingPluOnce()
        {
            var pork = Pork();
            pork.plu = "12345";
            pork.name = "Pork";
            var noPlu = Apple();
            // The handler never acknowledges, so every record sent counts as a failure.
            using (var scale = new TcpScale(record => null))
            {
                var result = DhApi.importProduct(new SyncScale { ip = "127.0.0.1" }, new List<SyncProduct> { pork, noPlu });

                // PLU 12345 keeps only its last four digits, giving slot 2345. The PLU-less Apple
                // sends no record at all but still counts as a failure and is named by its
                // barcode.
                Assert.StartsWith("!0W2345A100456B03000C0D000E21", Assert.Single(scale.Records));
                Assert.Equal(0, result.succCount);
                Assert.Equal(2, result.failCount);
                Assert.Contains("2100456失败", result.failInfo);
                Assert.Contains("条码：2000123失败", result.failInfo);

                // Syncing again reports this run's products only.
                result = DhApi.importProduct(new SyncScale { ip = "127.0.0.1" }, new List<SyncProduct> { Apple() });
                // DhApi.importProduct is static, yet this run's count must not include the two
                // failures from the first call.
                Assert.Equal(1, result.failCount);
            }
        }

        [Fact]
        public void EveryImporterRefusesAnEmptyProductListBeforeReachingTheScale()
        {
            var scale = new SyncScale { id = "e1", ip = "127.0.0.1" };
            var none = new List<SyncProduct>();

            Assert.Equal("商品列表不能为空", Assert.Throws<Exception>(() => new AclasApi().importProduct(scale, none)).Message);
            Assert.Equal("商品不能为空", Assert.Throws<Exception>(() => new YjyApi().importProduct(scale, none)).Message);
            Assert.Equal("商品不能为空", Assert.Throws<Exception>(() => new RDApi().importProduct(scale, none)).Message);
            Assert.Equal("商品列表不能为空",
                Assert.Throws<Exception>(() => new BlsApi().importProduct(new List<SyncScale> { scale }, none)).Message);
        }

        private static XmlDocument ToledoFile(string kind)
        {
            var doc = new XmlDocument();
            // The path joins the working directory, toledo_ plus scale id 7, and the file kind. It
            // only finds the files when called inside InTempDirectory after an import.
            doc.LoadXml(File.ReadAllText(Directory.GetCurrentDirectory() + "\\sync_scale\\extend\\toledo_7\\lorsalia_toledo_" + kind + ".xml"));
            return doc;
        }

        /// <summary>ToledoApi writes under the working directory; this one is thrown away after.</summary>
        private static void InTempDirectory(Action action)
        {
            var cwd = Directory.GetCurrentDirectory();
            // A GUID-named root gives each call its own folder. The bin folder inside it becomes
            // the working directory, and deleting root removes everything written beneath it.
            var root = Path.Combine(Path.GetTempPath(), "ride-sync-" + Guid.NewGuid().ToString("N"));
            var work = Path.Combine(root, "bin");
            Directory.CreateDirectory(work);
            Directory.SetCurrentDirectory(work);
            try
            {
                action();
            }
            finally
            {
                // The old directory is restored before root is deleted, because a process cannot
                // remove its own current directory on Windows, and later tests must not run inside
                // root.
                Directory.SetCurrentDirectory(cwd);
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// Listens on 127.0.0.1:4001, the port DhApi dials, keeps every record (one per line) and
        /// writes back what the handler returns for it; for null it hangs up, so DhApi's reads end at
        /// once instead of after their two 1 s timeouts.
        /// </summary>
        private sealed class TcpScale : IDisposable
        {
            /// <summary>
            /// Port 4001 is fixed, so only one TcpScale can listen at a time. Each Dahua test
            /// disposes its own through using, and Start throws if the port is still taken.
            /// </summary>
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 4001);
            private readonly Func<string, string> answer;
            private readonly List<string> records = new List<string>();

            public TcpScale(Func<string, string> answer)
            {
                this.answer = answer;
                listener.Start();
                // The thread is a background thread, so a blocked AcceptTcpClient does not keep
                // the test process alive.
                new Thread(Serve) { IsBackground = true }.Start();
            }

            public List<string> Records
            {
                // Returns a copy taken under the lock, because Serve adds records on its own
                // thread.
                get { lock (records) return records.ToList(); }
            }

            private void Serve()
            {
                try
                {
                    while (true)
                    {
                        // Connections are served one after another, each until the client closes
                        // it or the handler returns null.
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            var reader = new StreamReader(stream, Encoding.ASCII);
                            string line;
                            // ReadLine ends a record at the newline, so each record the scale
                            // receives must end in one.
                            while ((line = reader.ReadLine()) != null)
                            {
                                lock (records) records.Add(line);
                                var reply = answer(line);
                                if (reply == null) break;
                                var bytes = Encoding.ASCII.GetBytes(reply);
                                stream.Write(bytes, 0, bytes.Length);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // the listener was stopped
                }
            }

            public void Dispose()
            {
                // Stopping the listener makes the blocked AcceptTcpClient throw, and the catch in
                // Serve then ends the thread.
                listener.Stop();
            }
        }
    }
}
