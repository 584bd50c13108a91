/*
 * Holds SIM and modem details as bindable strings; setting Iccid also derives OperatorName by
 * looking up its first seven characters in a fixed table.
 */
using System.Collections.Generic;
using Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.ConfigurationVisualElement;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.ConfigurationVisualElement.Components.SimInfo
{
    internal class SimInfoViewModel : BaseViewModel<GsmModemConfigViewModel>
    {
        #region Внутреннее состояние
        private string iccid;
        #endregion
        private string operatorName;
        private string imei;
        private string imsi;
        private string ip;
        private string firmware;

        #region Внешний интерфейс
        public SimInfoViewModel(GsmModemConfigViewModel parent)
            : base(parent)
        {

        }

        public string Iccid
        {
            get { return this.iccid; }
            set
            {
                // The identifier is stored first and OperatorName is recomputed after it, so a
                // null identifier sets the operator name to null.
                this.Set(ref this.iccid, value);
                OperatorName = GetOperatorByIccid(value);
            }
        }

        public string OperatorName
        {
            get { return this.operatorName; }
            set { this.Set(ref this.operatorName, value); }
        }

        public string Imei
        {
            get { return this.imei; }
            set { this.Set(ref this.imei, value); }
        }

        public string Imsi
        {
            get { return this.imsi; }
            set { this.Set(ref this.imsi, value); }
        }

        public string Ip
        {
            get { return this.ip; }
            set { this.Set(ref this.ip, value); }
        }

        public string Firmware
        {
            get { return this.firmware; }
            set { this.Set(ref this.firmware, value); }
        }

        string GetOperatorByIccid(string iccid)
        {
            if (iccid == null)
                return null;

            // The table is rebuilt on every lookup. Its keys are distinct, since Add would throw
            // on a repeated key, and two prefixes map to the same name.
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("8970101", "MTS");
            dic.Add("8970102", "MegaFon");
            dic.Add("8970120", "Tele2");
            dic.Add("8970170", "Rostelecom");
            dic.Add("8970199", "Beeline");
            dic.Add("8970250", "Beeline");
            dic.Add("8970300", "Yota");
            dic.Add("8970350", "Tinkoff Mobile");
            dic.Add("8970370", "SberMobile");

            // Only the first seven characters are compared, and a shorter identifier is looked up
            // whole, so an empty string misses and yields the unknown-operator text with empty
            // parentheses.
            if (iccid.Length > 7)
                iccid = iccid.Substring(0, 7);
            string sOperator;
            dic.TryGetValue(iccid, out sOperator);

            // On a miss TryGetValue leaves the result null, so the fallback text shows the
            // compared prefix, for example the first seven characters of a twenty-character
            // identifier.
            return sOperator ?? $"Неизвестный оператор ({iccid})";
        }


        #endregion
    }
}
