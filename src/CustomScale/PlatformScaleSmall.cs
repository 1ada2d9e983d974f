using PCManualScale.Common;
using PCManualScale.Model;
using System;
using System.Linq;

namespace PCManualScale.CustomScale
{
    /// <summary>
    /// 小地磅实例
    /// </summary>
    public class PlatformScaleSmall : PlatformScale
    {
        public PlatformScaleSmall(SerialPortModel SerialPortModel)
            : base(SerialPortModel)
        {
            try
            {

            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PlatformScaleLog));
            }
        }


        /// <summary>
        /// Returns the last weight for blank input, input with no sign or unit marker, or unparsable
        /// input. A leading minus negates the result; "+" only marks positive. The text after the
        /// last space is taken as the unit.
        /// </summary>
        protected override decimal GetScaleWeightData(string data)
        {
            decimal weight = RealWeight;
            try
            {
                bool isPositive = true;
                data = data.Trim();
                if (string.IsNullOrWhiteSpace(data))
                    return RealWeight;
                if (!(data.Contains("-") || data.Contains("+") || data.Contains("kg") || data.Contains("lb")))
                    return RealWeight;

                // Everything up to and including the first "-" is dropped, so "-  12.5 kg" becomes
                // "  12.5 kg" and the final value is -12.5.
                if (data.Contains("-"))
                {
                    isPositive = false;
                    data = data.Substring(data.IndexOf("-") + 1);
                }

                if (data.Contains("+") && data.IndexOf("+") < data.Length)
                    data = data.Substring(data.IndexOf("+") + 1);
                // Leading spaces go, so the last space is the one before the unit.
                data = data.Trim();

                // The unit is only updated when text follows the last space, so a reading with no
                // unit keeps the previous ScaleUnit.
                if (data.LastIndexOf(" ") > 0 && data.LastIndexOf(" ") < data.Length - 1)
                    this.ScaleUnit = data.Substring(data.LastIndexOf(" ") + 1);
                if (data.LastIndexOf(" ") > 0)
                    data = data.Substring(0, data.LastIndexOf(" "));

                if (!decimal.TryParse(data, out weight))
                    return RealWeight;

                weight = isPositive ? weight : 0 - weight;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.Error, TypeHelper.GetIns().GetDescription(LogTypeEnum.PlatformScaleLog));
            }
            return weight;
        }
    }
}
