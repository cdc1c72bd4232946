/*
 * Defines a recursive rule tree and a routing list. An EARuleDef holds leaf Rule entries and
 * nested EARuleDef groups, each written as repeated elements with no wrapper, and a new group
 * starts as a conjunction with empty lists. EmailRouting is a separate RouteDef document that
 * lists routes by UniqueId.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Obnevio.EmailArchive.Models
{
    [Serializable()]
    public class EARuleDef
    {
        public EARuleDef()
        {
            // Stays true unless the XML sets IsConjunction to false.
            this.IsConjunction = true;
            this.Rules = new List<Rule>();
            this.RuleGroups = new List<EARuleDef>();
        }

        [XmlAttribute(AttributeName = "IsNegated")]
        public bool IsNegated { get; set; }

        [XmlAttribute(AttributeName = "IsConjunction")]
        public bool IsConjunction { get; set; }

        [XmlElement(ElementName = "Rule")]
        public List<Rule> Rules { get; set; }

        [XmlElement(ElementName = "RuleDef")]
        public List<EARuleDef> RuleGroups { get; set; }
    }

    [Serializable()]
    public class Rule
    {
        [XmlAttribute(AttributeName = "Key")]
        public string Key { get; set; }

        [XmlAttribute(AttributeName = "Operator")]
        public string Operator { get; set; }

        /// <summary>
        /// Each value is its own Value element, so one rule can carry several values.
        /// </summary>
        [XmlElement(ElementName = "Value")]
        public List<string> Value { get; set; }
    }

    [XmlRoot(ElementName = "RouteDef", IsNullable = false)]
    public class EmailRouting
    {
        public EmailRouting()
        {
            this.RouteList = new List<RouteRule>();
        }

        [XmlElement(ElementName = "Route")]
        public List<RouteRule> RouteList { get; set; }
    }

    public class RouteRule
    {
        [XmlAttribute(AttributeName = "UniqueId")]
        public string UniqueId { get; set; }
    }
}
