// Stand-in for SharePoint (not Microsoft's code): answers an SPQuery's CAML on the stored items of a list:
// Where with And/Or/Eq/Neq/Lt/Gt/Leq/Geq/IsNull/IsNotNull (Value Type Text, DateTime with IncludeTimeValue and
// StorageTZ, Counter, Boolean), OrderBy, RowLimit and paging through ListItemCollectionPosition.
// The stand-in's libraries keep their files in the root folder, so Folder and Scope="FilesOnly" select all items.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    internal static class Caml
    {
        internal static SPListItemCollection Run(SPList list, SPQuery q)
        {
            XElement query = XElement.Parse("<Query>" + (q.Query ?? "") + "</Query>");
            XElement where = query.Element("Where");
            List<XElement> order = query.Element("OrderBy") == null ? new List<XElement>() : query.Element("OrderBy").Elements("FieldRef").ToList();
            string[] names = order.Select(o => Store.Attr(o, "Name")).Concat(new[] { "ID" }).ToArray();
            bool[] desc = order.Select(o => Store.Attr(o, "Ascending").ToUpper() == "FALSE").Concat(new[] { false }).ToArray();
            Comparison<string[]> cmp = (a, b) =>
            {
                for (int i = 0; i < names.Length; i++)
                {
                    int c = Compare(a[i], b[i], TypeOf(list, names[i]));
                    if (c != 0) return desc[i] ? -c : c;
                }
                return 0;
            };
            var rows = list.LoadItems().Where(i => where == null || Eval(where.Elements().First(), i))
                .Select(i => new { Item = i, Key = names.Select(n => i.Raw(n)).ToArray() }).ToList();
            rows.Sort((a, b) => cmp(a.Key, b.Key));
            if (q.ListItemCollectionPosition != null) rows = rows.Where(r => cmp(r.Key, q.ListItemCollectionPosition.Key) > 0).ToList();
            SPListItemCollectionPosition next = null;
            if (q.RowLimit > 0 && rows.Count > q.RowLimit)
            {
                rows = rows.Take((int)q.RowLimit).ToList();
                next = new SPListItemCollectionPosition(rows.Last().Key);
            }
            return new SPListItemCollection(list, rows.Select(r => r.Item).ToList(), next);
        }

        private static SPFieldType TypeOf(SPList list, string name)
        {
            SPField f = list.Fields.Get(name);
            return f == null ? SPFieldType.Text : f.Type;
        }

        private static bool Eval(XElement e, SPListItem item)
        {
            string op = e.Name.LocalName;
            // And and Or accept any number of conditions here, where real CAML takes exactly two
            // under each.
            if (op == "And") return e.Elements().All(c => Eval(c, item));
            if (op == "Or") return e.Elements().Any(c => Eval(c, item));
            string raw = item.Raw(Store.Attr(e.Element("FieldRef"), "Name"));
            if (op == "IsNull") return string.IsNullOrEmpty(raw);
            if (op == "IsNotNull") return !string.IsNullOrEmpty(raw);
            XElement v = e.Element("Value");
            string type = Store.Attr(v, "Type");
            string have = raw, want = v.Value.Trim();
            if (type == "DateTime")
            {
                if (string.IsNullOrEmpty(raw)) return op == "Neq";
                // Stored times are local; the value is UTC with StorageTZ="TRUE", else a local time written with 'Z'.
                DateTime h = DateTime.Parse(raw, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                DateTime w = Store.Attr(v, "StorageTZ").ToUpper() == "TRUE"
                    ? DateTime.Parse(want, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToLocalTime()
                    : DateTime.Parse(want.TrimEnd('Z'), CultureInfo.InvariantCulture);
                if (Store.Attr(v, "IncludeTimeValue").ToUpper() != "TRUE") { h = h.Date; w = w.Date; }
                have = h.Ticks.ToString("D20"); want = w.Ticks.ToString("D20");
                type = "Text";
            }
            int c = Compare(have ?? "", want, type == "Counter" || type == "Integer" || type == "Number" ? SPFieldType.Counter
                : type == "Boolean" ? SPFieldType.Boolean : SPFieldType.Text);
            switch (op)
            {
                case "Eq": return c == 0;
                case "Neq": return c != 0;
                case "Lt": return c < 0;
                case "Gt": return c > 0;
                case "Leq": return c <= 0;
                case "Geq": return c >= 0;
            }
            // Other comparison elements that real SharePoint answers, such as Contains, BeginsWith
            // and In, throw here.
            throw new NotSupportedException("CAML element " + op);
        }

        private static int Compare(string a, string b, SPFieldType type)
        {
            if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b)) return string.IsNullOrEmpty(a).CompareTo(string.IsNullOrEmpty(b)) * -1;
            switch (type)
            {
                case SPFieldType.Counter: return double.Parse(a, CultureInfo.InvariantCulture).CompareTo(double.Parse(b, CultureInfo.InvariantCulture));
                case SPFieldType.DateTime: return ((DateTime)Store.FromRaw(a, type)).CompareTo((DateTime)Store.FromRaw(b, type));
                case SPFieldType.Boolean: return ((bool)Store.FromRaw(a, type)).CompareTo((bool)Store.FromRaw(b, type));
                default: return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
