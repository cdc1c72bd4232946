namespace Obnevio.EmailArchive.Models
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// A serializable class for import automation rule definitions.
    /// </summary>
    [System.Serializable]
    public class EARuleDef
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EARuleDef" /> class.
        /// </summary>
        public EARuleDef()
        {
            // IsConjunction defaults to true, so a new group, or one read without the attribute,
            // joins its members with AND. IsNegated stays false.
            this.IsConjunction = true;
            // Rules and RuleGroups start as empty lists so a group with no Rule or RuleDef
            // elements can be walked without null checks. XmlSerializer adds the elements it reads
            // to these lists.
            this.Rules = new List<Rule>();
            // RuleGroups holds EARuleDef itself, so groups can nest to any depth. Each nested
            // group has its own IsNegated and IsConjunction.
            this.RuleGroups = new List<EARuleDef>();
        }

        /// <summary>
        /// Gets or sets a value indicating whether the rules will be negated.
        /// The rule will be negated vi a unary negation operator (!); only the immediate condition or group will be negated.
        /// </summary>
        /// <value>
        /// <c>true</c> if rules are negated; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute(AttributeName = "IsNegated")]
        public bool IsNegated { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the rules will be evaluated with .
        /// The rule group will be evaluated via a conjunction operator (&amp;&amp;). Default value is true.
        /// </summary>
        /// <value>
        ///    <c>true</c> if the rule conditions and rule group collections will be concatenated via AND; <c>false</c> will be concatenated via OR.
        /// </value>
        [XmlAttribute(AttributeName = "IsConjunction")]
        public bool IsConjunction { get; set; }

        /// <summary>
        /// Gets or sets the collection of rules.
        /// </summary>
        /// <value>
        /// The collection of rules.
        /// </value>
        [XmlElement(ElementName = "Rule")]
        public List<Rule> Rules { get; set; }

        /// <summary>
        /// Gets or sets the collection of rule groups.
        /// </summary>
        /// <value>
        /// The collection of rule groups.
        /// </value>
        [XmlElement(ElementName = "RuleDef")]
        public List<EARuleDef> RuleGroups { get; set; }
    }

    /// <summary>
    /// A serializable class for a rule.
    /// </summary>
    [System.Serializable]
    public class Rule
    {
        /// <summary>
        /// Gets or sets the key of the rule.
        /// </summary>
        /// <value>
        /// The key of the rule.
        /// </value>
        [XmlAttribute(AttributeName = "Key")]
        public string? Key { get; set; }

        /// <summary>
        /// Gets or sets the operator of the rule.
        /// </summary>
        /// <value>
        /// The operator of the rule.
        /// </value>
        [XmlAttribute(AttributeName = "Operator")]
        public string? Operator { get; set; }

        /// <summary>
        /// Gets or sets the value in the rule. For checking an email message property, this property value should be set to a String value while for checking an email header property, this property value should be set to an array of String values.
        /// </summary>
        /// <value>
        /// The value in the rule.
        /// </value>
        [XmlElement(ElementName = "Value")]
        public List<string?>? Value { get; set; }
    }
}
