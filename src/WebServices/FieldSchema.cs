using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Microsoft.SharePoint;

namespace Syrilix.SharePoint.UI.Administration.Lists.WebServices
{
    /// <summary>
    /// The schema of one field of a source list, read from a <c>&lt;Field&gt;</c> node that the
    /// SharePoint Lists web service returns with GetList.
    /// </summary>
    public class FieldSchema
    {
        #region properties

        /// <summary>
        /// The internal name; the Name attribute, which also names the field's "ows_" column in
        /// GetListItems, or the StaticName attribute when Name is missing.
        /// </summary>
        public string InternalName { get; private set; }

        public string DisplayName { get; private set; }

        public bool Hidden { get; private set; }

        /// <summary>
        /// The type the Type attribute names; Invalid for a type name SPFieldType does not know.
        /// A calculated field keeps Calculated here; its value type is in NetType.
        /// </summary>
        public SPFieldType FieldType { get; set; }

        public string Description { get; private set; }

        /// <summary>
        /// The text of the &lt;Default&gt; child, null when there is none.
        /// </summary>
        public string DefaultValue { get; private set; }

        /// <summary>
        /// The text of the &lt;DefaultFormula&gt; child, null when there is none.
        /// </summary>
        public string DefaultFormula { get; private set; }

        public bool Required { get; private set; }

        /// <summary>
        /// The &lt;CHOICE&gt; texts of the &lt;CHOICES&gt; child; empty for a field without choices.
        /// </summary>
        public List<string> Choices { get; private set; }

        public int MaxLength { get; private set; }

        public int NumberOfLines { get; private set; }

        public bool RichText { get; private set; }

        /// <summary>
        /// The RichTextMode attribute as given (for example "FullHtml"), empty when missing.
        /// </summary>
        public string RichTextMode { get; private set; }

        public bool IsolateStyles { get; private set; }

        /// <summary>
        /// Number of decimals; -1 (automatic) when the Decimals attribute is missing.
        /// </summary>
        public int Decimals { get; private set; }

        public double MaxValue { get; private set; }

        public double MinValue { get; private set; }

        public bool Percentage { get; private set; }

        /// <summary>
        /// The Format attribute (for example "DateOnly"), empty when missing.
        /// </summary>
        public string Format { get; private set; }

        public bool IsCalculated { get; private set; }

        /// <summary>
        /// The .NET type of the field's values (of the ResultType for a calculated field); null for
        /// a computed field, which holds no value of its own.
        /// </summary>
        public Type NetType { get; private set; }

        #endregion

        /// <summary>
        /// Reads the schema from one &lt;Field&gt; node; missing attributes give SharePoint's defaults.
        /// </summary>
        public FieldSchema(XmlNode fieldNode)
        {
            InternalName = Attribute(fieldNode, "Name") ?? Attribute(fieldNode, "StaticName");
            DisplayName = Attribute(fieldNode, "DisplayName") ?? InternalName;
            Hidden = IsTrue(fieldNode, "Hidden");
            FieldType = ParseFieldType(Attribute(fieldNode, "Type"));
            Description = Attribute(fieldNode, "Description") ?? string.Empty;
            DefaultValue = ChildText(fieldNode, "Default");
            DefaultFormula = ChildText(fieldNode, "DefaultFormula");
            Required = IsTrue(fieldNode, "Required");

            Choices = new List<string>();
            XmlNode choicesNode = Child(fieldNode, "CHOICES");
            if (choicesNode != null)
            {
                foreach (XmlNode choiceNode in choicesNode.ChildNodes)
                {
                    if (choiceNode.LocalName == "CHOICE")
                        Choices.Add(choiceNode.InnerText);
                }
            }

            MaxLength = IntAttribute(fieldNode, "MaxLength", 255);
            NumberOfLines = IntAttribute(fieldNode, "NumLines", 6);
            RichText = IsTrue(fieldNode, "RichText");
            RichTextMode = Attribute(fieldNode, "RichTextMode") ?? string.Empty;
            IsolateStyles = IsTrue(fieldNode, "IsolateStyles");
            Decimals = IntAttribute(fieldNode, "Decimals", -1);
            MaxValue = DoubleAttribute(fieldNode, "Max", double.MaxValue);
            MinValue = DoubleAttribute(fieldNode, "Min", double.MinValue);
            Percentage = IsTrue(fieldNode, "Percentage");
            Format = Attribute(fieldNode, "Format") ?? string.Empty;

            IsCalculated = FieldType == SPFieldType.Calculated;
            NetType = GetNetType(IsCalculated ? ParseFieldType(Attribute(fieldNode, "ResultType")) : FieldType);
        }

        #region private methods

        private static SPFieldType ParseFieldType(string typeName)
        {
            SPFieldType fieldType;
            return Enum.TryParse(typeName, out fieldType) ? fieldType : SPFieldType.Invalid;
        }

        /// <summary>
        /// Numbers, dates and yes/no values get their own type, a computed field none, all others
        /// (text, choices, lookups, users, urls...) are strings.
        /// </summary>
        private static Type GetNetType(SPFieldType fieldType)
        {
            switch (fieldType)
            {
                case SPFieldType.Integer:
                case SPFieldType.Counter:
                    return typeof(int);
                case SPFieldType.Number:
                case SPFieldType.Currency:
                    return typeof(double);
                case SPFieldType.DateTime:
                    return typeof(DateTime);
                case SPFieldType.Boolean:
                    return typeof(bool);
                case SPFieldType.Computed:
                    return null;
                default:
                    return typeof(string);
            }
        }

        private static string Attribute(XmlNode node, string name)
        {
            XmlAttribute attribute = node.Attributes == null ? null : node.Attributes[name];
            return attribute == null ? null : attribute.Value;
        }

        private static bool IsTrue(XmlNode node, string name)
        {
            return string.Equals(Attribute(node, name), "TRUE", StringComparison.OrdinalIgnoreCase);
        }

        private static int IntAttribute(XmlNode node, string name, int defaultValue)
        {
            int value;
            return int.TryParse(Attribute(node, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        private static double DoubleAttribute(XmlNode node, string name, double defaultValue)
        {
            double value;
            return double.TryParse(Attribute(node, name), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        /// <summary>
        /// The child element with the given local name; the web service's nodes carry its soap
        /// namespace, so the namespace is not compared.
        /// </summary>
        private static XmlNode Child(XmlNode node, string localName)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element && child.LocalName == localName)
                    return child;
            }
            return null;
        }

        private static string ChildText(XmlNode node, string localName)
        {
            XmlNode child = Child(node, localName);
            return child == null ? null : child.InnerText;
        }

        #endregion
    }
}
