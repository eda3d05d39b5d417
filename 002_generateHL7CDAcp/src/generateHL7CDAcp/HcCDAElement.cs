/*
 * Writes one result item as an observation under the current element. Items with a group code
 * share one organizer, with a component each, and other items get their own entry. The value
 * element depends on the item's data type and on the not-done and unmeasurable markers. Numeric
 * values are checked against the input range and given an L or H interpretation from the
 * normalized range. Parse and range problems are logged and counted, but the value is still
 * written.
 */
using System.Globalization;
using System.Xml;

namespace generateHL7CDAcp
{
    /// <summary>
    /// 健診結果の１項目を entry/observation として書き出す
    /// </summary>
    class HcCDAElement : CDAElement
    {
        public HcCDAElement(XmlNode cdaElement, XmlDocument xmlDoc, XmlNamespaceManager nsManager, string ns)
            : base(cdaElement, xmlDoc, nsManager, ns)
        {
        }

        private HcCDAElement(XmlNode cdaElement)
            : base(cdaElement)
        {
        }

        public void WriteSuperEntry(HcXmlItemInfo itemInfo, string jlac, string value, string author)
        {
            XmlNode parent;
            string group = itemInfo.GetGroupCode(jlac);
            if (group != null && group.Length > 0)
            {
                // 同じグループ（XMLITEM_BAT）の項目は１つの organizer にまとめる
                XmlNode organizer = _cdaElement.SelectSingleNode("hl7:entry/hl7:organizer[hl7:code/@code='" + group + "']", _xmlManager);
                if (organizer == null)
                {
                    XmlNode entry = AppendCDABodyElement("entry");
                    organizer = new HcCDAElement(entry).AppendCDABodyElement("organizer", new string[,] { { "classCode", "BATTERY" }, { "moodCode", "EVN" } });
                    new HcCDAElement(organizer).AppendCDABodyElement("code", new string[,] { { "code", group } });
                }
                parent = new HcCDAElement(organizer).AppendCDABodyElement("component");
            }
            else
            {
                parent = AppendCDABodyElement("entry");
            }

            HcCDAElement obs = new HcCDAElement(new HcCDAElement(parent).AppendCDABodyElement("observation", new string[,] { { "classCode", "OBS" }, { "moodCode", "EVN" } }));
            obs.AppendCDABodyElement("code", new string[,] {
                { "code", jlac }, { "codeSystem", itemInfo.GetItemOid(jlac) }, { "displayName", itemInfo.GetXmlName(jlac) } });

            string type = itemInfo.GetDataType(jlac);
            string unit = itemInfo.GetXmlUnit(jlac);
            string interpretation = "";
            string low = itemInfo.GetNormalizedLow(jlac);
            string high = itemInfo.GetNormalizedHigh(jlac);
            // The two marker values become a value with nullFlavor NI for 未実施 or OTH for 測定不能,
            // keeping the item's xsi:type.
            if (value == "未実施" || value == "測定不能")
            {
                obs.AppendCDABodyElement("value", new string[,] { { "xsi:type", type }, { "nullFlavor", value == "未実施" ? "NI" : "OTH" } });
            }
            else if (value.Length == 0)
            {
                // 著者だけの項目
            }
            else if (type == "PQ")
            {
                double v;
                // Parsing uses the invariant culture, so "5,2" is not a number here. Even then the
                // raw text is written as the PQ value.
                if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                {
                    LogError(jlac, itemInfo, value, "数値ではない");
                }
                else
                {
                    if (Below(v, itemInfo.GetInputLow(jlac)) || Above(v, itemInfo.GetInputHigh(jlac)))
                    {
                        LogError(jlac, itemInfo, value, "入力範囲外");
                    }
                    // H is set after L, so it wins if both limits are crossed. With low "3.5",
                    // high "5.0" and value "6.1", the code is H.
                    if (Below(v, low)) interpretation = "L";
                    if (Above(v, high)) interpretation = "H";
                }
                obs.AppendCDABodyElement("value", new string[,] { { "xsi:type", "PQ" }, { "value", value }, { "unit", unit } });
            }
            else if (type == "CD" || type == "CO")
            {
                obs.AppendCDABodyElement("value", new string[,] { { "xsi:type", type }, { "code", value }, { "codeSystem", itemInfo.GetValueOid(jlac) } });
            }
            else
            {
                obs.AppendCDABodyElement("value", new string[,] { { "xsi:type", "ST" } }, value);
            }

            if (interpretation.Length > 0)
            {
                obs.AppendCDABodyElement("interpretationCode", new string[,] { { "code", interpretation }, { "codeSystem", "2.16.840.1.113883.5.83" } });
            }
            if (author != null && author.Length > 0)
            {
                XmlNode assigned = new HcCDAElement(obs.AppendCDABodyElement("author")).AppendCDABodyElement("assignedAuthor");
                new HcCDAElement(new HcCDAElement(assigned).AppendCDABodyElement("assignedPerson")).AppendCDABodyElement("name", author);
            }
            // The reference range appears only for PQ items with at least one normalized bound,
            // and each bound uses the item's unit.
            if (type == "PQ" && ((low != null && low.Length > 0) || (high != null && high.Length > 0)))
            {
                XmlNode range = new HcCDAElement(obs.AppendCDABodyElement("referenceRange")).AppendCDABodyElement("observationRange");
                HcCDAElement ivl = new HcCDAElement(new HcCDAElement(range).AppendCDABodyElement("value", new string[,] { { "xsi:type", "IVL_PQ" } }));
                if (low != null && low.Length > 0) ivl.AppendCDABodyElement("low", new string[,] { { "value", low }, { "unit", unit } });
                if (high != null && high.Length > 0) ivl.AppendCDABodyElement("high", new string[,] { { "value", high }, { "unit", unit } });
            }
        }

        /// <summary>
        /// A null or unparsable limit returns false, so a missing bound never flags a value.
        /// </summary>
        private static bool Below(double v, string limit)
        {
            double d;
            return limit != null && double.TryParse(limit, NumberStyles.Float, CultureInfo.InvariantCulture, out d) && v < d;
        }

        private static bool Above(double v, string limit)
        {
            double d;
            return limit != null && double.TryParse(limit, NumberStyles.Float, CultureInfo.InvariantCulture, out d) && v > d;
        }

        private void LogError(string jlac, HcXmlItemInfo itemInfo, string value, string reason)
        {
            ErrorLogHandler.SetErrorMsg(jlac + " " + itemInfo.GetXmlName(jlac) + " の値(" + value + ")が" + reason);
            ErrorLogHandler.SetErrorLevel("E");
            ErrorLogHandler.OutLog();
            // _errorCount is inherited, and the caller reads the total from the body.
            _errorCount++;
        }
    }
}
