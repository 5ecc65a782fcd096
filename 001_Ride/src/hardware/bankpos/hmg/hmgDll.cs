/*
 * Imports CreditTrans from the bank POS DLL, passing input and output through StringBuilder
 * buffers and returning an int.
 */
namespace Ride.hardware.bankpos.hmg
{
    using System.Text;
    using System.Runtime.InteropServices;

    public static class HmgDll
    {
        private const string DLL_PATH = @"extend\bankpos\bankpos.dll";

        [DllImport(DLL_PATH)]
        public static extern int CreditTrans(StringBuilder strin, StringBuilder strout);
    }
}
