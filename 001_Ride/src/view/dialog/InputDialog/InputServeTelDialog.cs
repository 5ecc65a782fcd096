/*
 * Saves a service phone number in LocalData under SERVE_TEL, as JSON with name and tel fields. If
 * a saved number exists, InitView shows it and changes the title and hint to view-only text.
 * Confirm asks for a second confirmation and, when accepted, saves and closes. Because AllowInput
 * is false, Append ignores every typed digit and dot.
 */
using Newtonsoft.Json.Linq;
using Ride.util;
using RestSharp;

namespace Ride.view.dialog.InputDialog
{
    public class InputServeTelDialog : BaseKeyboardInputDialog
    {
        public InputServeTelDialog(string defValue = "", System.Windows.Window owner = null) : base(defValue, owner)
        {
            AllowInput = false;
        }

        public override void InitView()
        {
            base.InitView();
            tvTitle.Text = ("请输入服务电话");
            tvHint.Text = ("请确认电话是否正确，当前不可更改");
            mAllowInputDot = false;
            //进入界面加载本地数据
            string server = LocalData.Get("SERVE_TEL", "");
            // Stops when nothing is stored. Otherwise the string is parsed as JSON and its tel
            // field is read.
            if (!server.NotEmpty()) return;
            JObject jo = JObject.Parse(server);
            string tel = (string)jo["tel"];
            if (!tel.NotEmpty()) return;
            tvInput.Text = (tel);
            tvHint.Text = ("服务电话不可更改");
            tvTitle.Text = ("当前仅供查看");
        }

        public override void OnClickConfirm()
        {
            base.OnClickConfirm();
            string tel = tvInput.Text;
            if (tel.IsEmpty()) return;
            this.AlertDialog($"请再次确认电话号码是否正确:{tel}", () =>
            {

                JsonObject jsonObject = new JsonObject();
                jsonObject["name"] = ("");
                jsonObject["tel"] = (tel);

                LocalData.Put("SERVE_TEL", jsonObject.ToString());

                Close();


            }, null, "确定", "取消", "");
        }
    }
}
