using Obnevio.EmailArchive.Email;
using Obnevio.EmailArchive.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Obnevio.EmailArchive.Utils
{
    /// <summary>
    /// Validates and evaluates import rules against message header fields, which are looked up on
    /// ILfMailInfo by property name through reflection.
    /// </summary>
    public class ImportRuleUtils
    {
        #region Rule validity
        /// <summary>
        /// Checks if a rule definition is valid.
        /// </summary>
        /// <param name="ruleDef">The rule definition.</param>
        /// <returns>Whether the given rule definition is valid.</returns>
        public static bool ValidateRuleGroup(EARuleDef ruleDef)
        {
            // A missing rule group counts as valid, matching MatchRuleGroup where a missing group
            // matches every message.
            if (ruleDef == null) { return true; }

            if (ruleDef.Rules != null)
            {
                // If rules are not valid, return false
                foreach (var rule in ruleDef.Rules)
                {
                    if (!ValidateSingleRule(rule))
                    {
                        return false;
                    }
                }
            }

            if (ruleDef.RuleGroups != null)
            {
                foreach (var subRuleDef in ruleDef.RuleGroups)
                {
                    if (!ValidateRuleGroup(subRuleDef))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Checks if a single rule object is valid
        /// </summary>
        /// <param name="rule">The rule object to be evaluated.</param>
        /// <returns>Whether the rule object is valid.</returns>
        private static bool ValidateSingleRule(Rule rule)
        {
            // The operator name is parsed ignoring case, so "equal" and "Equal" are the same; an
            // unknown operator makes the rule invalid.
            if (Enum.TryParse(rule.Operator, true, out Operator op))
            {
                Type propertyType;
                try
                {
                    // The key must name a public instance property of ILfMailInfo, ignoring case;
                    // an unknown key makes GetProperty return null, and the resulting exception is
                    // turned into false.
                    propertyType = typeof(ILfMailInfo).GetProperty(rule.Key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase).PropertyType;
                }
                catch // The key argument of the rule is wrong
                {
                    return false;
                }

                switch (op)
                {
                    case Operator.Equal:
                    case Operator.IsIn:
                    case Operator.AnyIn:
                        // The values are also converted to the property type here so that matching
                        // can rely on them parsing, but properties of other types are not checked
                        // for value format.
                        if (rule.Value == null || rule.Value.Count < 1) { return false; } // Values cannot be empty
                        if (!ValidateValueType(propertyType, rule.Value)) { return false; }
                        break;
                    case Operator.Contain:
                    case Operator.StartWith:
                    case Operator.EndWith:
                        if (rule.Value == null || rule.Value.Count != 1) { return false; } // Values must have one and only one value
                        if (!(propertyType == typeof(string) || propertyType == typeof(List<string>))) { return false; } // Only string properties can use this operator
                        break;
                    case Operator.MatchRegex:
                        if (rule.Value == null || rule.Value.Count != 1) { return false; } // Values must have one and only one value
                        foreach (var pat in rule.Value)
                        {
                            if (!ValidateRegexPattern(pat)) { return false; }
                        }
                        if (!(propertyType == typeof(string) || propertyType == typeof(List<string>))) { return false; } // Only string properties can use this operator
                        break;
                    case Operator.IsEmpty:
                        if (!(propertyType == typeof(string) || propertyType == typeof(List<string>))) { return false; } // Only string properties can use this operator
                        break;
                    case Operator.Greater:
                    case Operator.GreaterOrEqual:
                    case Operator.Less:
                    case Operator.LessOrEqual:
                        if (rule.Value == null || rule.Value.Count != 1) { return false; } // Values must have exactly one value
                        // Importance is not accepted here, even though the comparison code can
                        // compare it.
                        if (!(propertyType == typeof(DateTime) || propertyType == typeof(int))) { return false; } // Only DateTime and int have an "order"
                        if (!ValidateValueType(propertyType, rule.Value)) return false;
                        break;
                    case Operator.Between:
                        // Only the first two values are used as range bounds; any further values
                        // are ignored.
                        if (rule.Value == null || rule.Value.Count < 2) { return false; } // Values must have at least two value
                        if (!(propertyType == typeof(DateTime) || propertyType == typeof(int))) { return false; } // Only DateTime and int have an "order"
                        if (!ValidateValueType(propertyType, rule.Value)) return false;
                        break;
                    default:
                        return false;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Validate if the values of a expected list can be converted to the given type
        /// </summary>
        /// <param name="type">The given type</param>
        /// <param name="expectedList">The list of expected values.</param>
        /// <returns>Whether all the values are valid.</returns>
        private static bool ValidateValueType(Type type, List<string> expectedList)
        {
            if (type == typeof(DateTime))
            {
                foreach (var expectedString in expectedList)
                {
                    if (!GeneralEmailHeaderParser.TryParseDateTime(expectedString, out DateTime dateTime))
                    { return false; }
                }
            }
            else if (type == typeof(int))
            {
                foreach (var expectedString in expectedList)
                {
                    if (!int.TryParse(expectedString, out int i))
                    { return false; }
                }
            }
            return true;
        }

        /// <summary>
        /// Validate if regex can parse the pattern.
        /// </summary>
        /// <param name="pattern">The pattern.</param>
        /// <returns>Whether the pattern can be parsed by regex.</returns>
        private static bool ValidateRegexPattern(string pattern)
        {
            try
            {
                var r = new Regex(pattern);
                return true;
            }
            catch
            { }

            return false;
        }
        #endregion

        #region Rule matching 
        /// <summary>
        /// Check if a list of rules can match with the passed-in email information.
        /// </summary>
        /// <param name="ruleDef">The rule definition.</param>
        /// <param name="messageInfo">The contents of the message header.</param>
        /// <returns>Whether the rules matches the email information.</returns>
        public static bool MatchRuleGroup(EARuleDef ruleDef, ILfMailInfo messageInfo)
        {
            // A group with no rules and no subgroups matches every message, and a negated empty
            // group does too, because this check comes before negation is applied.
            if ((ruleDef == null) || ((ruleDef.Rules == null || ruleDef.Rules.Count == 0) && (ruleDef.RuleGroups == null || ruleDef.RuleGroups.Count == 0))) { return true; }

            if (ruleDef.IsConjunction)
            {
                bool isMathed = true;
                if (ruleDef.Rules != null)
                {
                    foreach (var rule in ruleDef.Rules)
                    {
                        // Later rules are not evaluated once the result is false, because && stops
                        // at the first false value.
                        isMathed = isMathed && MatchSingleRule(rule, messageInfo);
                    }
                }
                if (ruleDef.RuleGroups != null)
                {
                    foreach (var subRuleDef in ruleDef.RuleGroups)
                    {
                        isMathed = isMathed && MatchRuleGroup(subRuleDef, messageInfo);
                    }
                }
                // Negation applies to the combined result of the whole group, not to each rule.
                return ruleDef.IsNegated ? !isMathed : isMathed;
            }
            else
            {
                // An OR group starts false and becomes true once any rule or subgroup matches;
                // later ones are then skipped because || stops early.
                bool isMathed = false;
                if (ruleDef.Rules != null)
                {
                    foreach (var rule in ruleDef.Rules)
                    {
                        isMathed = isMathed || MatchSingleRule(rule, messageInfo);
                    }
                }

                if (ruleDef.RuleGroups != null)
                {
                    foreach (var subRuleDef in ruleDef.RuleGroups)
                    {
                        isMathed = isMathed || MatchRuleGroup(subRuleDef, messageInfo);
                    }
                }
                return ruleDef.IsNegated ? !isMathed : isMathed; 
            }
        }

        /// <summary>
        /// Determines if the message satisfies the given rule.
        /// </summary>
        /// <param name="rule">The rule definition.</param>
        /// <param name="messageInfo">The contents of the message header.</param>
        /// <returns>Whether the email matchs the rule.</returns>
        public static bool MatchSingleRule(Rule rule, ILfMailInfo messageInfo)
        {
            List<string> expectedList = rule.Value;
            // The header is read before the operator is checked, so an unknown key throws even
            // when the operator is also unknown.
            object actualValue = RetrieveHeader(rule.Key, messageInfo);

            if (!Enum.TryParse(rule.Operator, true, out Operator op))
            { return false; }

            bool matched = false;
            switch (op)
            {
                case Operator.Equal:
                    matched = AreEqual(expectedList, actualValue);
                    break;
                case Operator.Greater:
                    matched = NumericCompare(expectedList, actualValue, NumericRelation.Greater);
                    break;
                case Operator.GreaterOrEqual:
                    matched = NumericCompare(expectedList, actualValue, NumericRelation.GreaterOrEqual);
                    break;
                case Operator.Less:
                    matched = NumericCompare(expectedList, actualValue, NumericRelation.Less);
                    break;
                case Operator.LessOrEqual:
                    matched = NumericCompare(expectedList, actualValue, NumericRelation.LessOrEqual);
                    break;
                case Operator.Contain:
                    matched = MatchStringRelation(expectedList, actualValue, StringRelation.Contain);
                    break;
                case Operator.StartWith:
                    matched = MatchStringRelation(expectedList, actualValue, StringRelation.StartWith);
                    break;
                case Operator.EndWith:
                    matched = MatchStringRelation(expectedList, actualValue, StringRelation.EndWith);
                    break;
                case Operator.IsEmpty:
                    matched = IsEmpty(actualValue);
                    break;
                case Operator.MatchRegex:
                    matched = MatchStringRelation(expectedList, actualValue, StringRelation.MatchRegex);
                    break;
                case Operator.Between:
                    matched = NumericBetween(expectedList, actualValue);
                    break;
                case Operator.IsIn:
                    matched = IsIn(expectedList, actualValue);
                    break;
                case Operator.AnyIn:
                    matched = IsAnyIn(expectedList, actualValue);
                    break;
                default:
                    matched = false;
                    break;
            }

            return matched;
        }

        /// <summary>
        /// Retrieve the corresponding header object with the given key from the rule.
        /// </summary>
        /// <param name="key">The keyword used for retrieval</param>
        /// <param name="messageInfo">The contents of the message header.</param>
        /// <returns>The corresponding header object.</returns>
        private static object RetrieveHeader(string key, ILfMailInfo messageInfo)
        {
            // Looked up on the runtime type of messageInfo, not on ILfMailInfo as in validation,
            // so the key must also be a public property of the concrete class.
            return messageInfo.GetType().GetProperty(key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase).GetValue(messageInfo,null);
        }
        #endregion

        #region Rule find if target matches expected value
        #region Equal
        /// <summary>
        /// Determines if the two objects are the same (only for primitive types).
        /// </summary>
        /// <param name="expectedList">A list of expected outcome.</param>
        /// <param name="actual">The actual outcome.</param>
        /// <returns>Whether the two outcomes are the same.</returns>
        private static bool AreEqual(List<string> expectedList, object actual)
        {
            // A null header value throws here; only the string relations and IsEmpty handle null.
            Type actualType = actual.GetType();

            // Any List<> goes to list comparison, but that only handles List<string>; other list
            // types never match.
            if (actualType.IsGenericType && actualType.GetGenericTypeDefinition() == typeof(List<>)) // List<string>
            {
                return AreListValueEqual(expectedList, actual);
            }
            else
            {
                return AreSingleValueEqual(expectedList, actual);
            }
        }

        /// <summary>
        /// Compares a expected list against a single value
        /// </summary>
        /// <param name="expectedList">The expected list of values. The actual value matches if it equals any of them.</param>
        /// <param name="actual">The actula object.</param>
        /// <returns>Whether the they are the same.</returns>
        private static bool AreSingleValueEqual(List<string> expectedList, object actual)
        {
            var actualType = actual.GetType();

            if (actualType == typeof(string))
            {
                string actualString = (string)actual;

                foreach (var expectedString in expectedList)
                {
                    // A string matches if it equals any expected value, ignoring case.
                    if (string.Equals(expectedString, actualString, StringComparison.InvariantCultureIgnoreCase))
                    { return true; }
                }
                return false;

            }
            else if (actualType == typeof(DateTime))
            {
                // Convert each expected value into DateTime for comparison.
                DateTime actualDateTime = (DateTime)actual;
                foreach (var expectedVal in expectedList)
                {
                    // Expected values that do not parse as dates are skipped rather than failing
                    // the whole comparison.
                    if (GeneralEmailHeaderParser.TryParseDateTime(expectedVal, out var dateTimeExpected))
                    {
                        // Tick comparison ignores the DateTimeKind, so a local and a UTC value
                        // with the same ticks are equal.
                        if (dateTimeExpected.Ticks == actualDateTime.Ticks)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            else if (actualType == typeof(int))
            {
                int actualInt = (int)actual;
                foreach (var expectedVal in expectedList)
                {
                    if (!int.TryParse(expectedVal, out int expectedInt))
                        continue;
                    if (expectedInt == actualInt)
                    {
                        return true;
                    }
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Compares a expected list against a list of values
        /// </summary>
        /// <param name="expectedList">The expected list</param>
        /// <param name="actual">The actual list.</param>
        /// <returns>Whether they are equal.</returns>
        private static bool AreListValueEqual(List<string> expectedList, object actual)
        {
            Type actualType = actual.GetType();

            if (actualType == typeof(List<string>))
            {
                var actualStrings = (List<string>)actual;
                return AreStringListEqual(expectedList, actualStrings);
            }

            return false;
        }

        /// <summary>
        /// Helper method to Compares two string lists
        /// </summary>
        /// <param name="expected">The first list.</param>
        /// <param name="actual">The second list to compare against.</param>
        /// <returns>Whether the two lists are equal.</returns>
        private static bool AreStringListEqual(List<string> expected, List<string> actual)
        {
            // Lists are equal as multisets, ignoring order: ["b","a"] equals ["A","B"]; an empty
            // actual list never matches, even against an empty expected list.
            if (expected.Count != actual.Count || actual.Count == 0) { return false; }

            var comparedList1 = new List<string>(expected);
            var comparedList2 = new List<string>(actual);
            // Sort uses the current culture with case sensitivity while the comparison below
            // ignores case, so lists that differ only in letter case may sort differently and fail
            // to match.
            comparedList1.Sort();
            comparedList2.Sort();

            for (int i = 0; i < comparedList1.Count; i++)
            {
                if (!string.Equals(comparedList1[i], comparedList2[i], StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
            }

            return true;
        }
        #endregion

        #region IsIn
        /// <summary>
        /// Determines if the actual value is in the expected string list.
        /// </summary>
        /// <param name="expectedList">A list of expected outcome.</param>
        /// <param name="actual">The actual outcome.</param>
        /// <returns>Whether the list is actually in the expectation.</returns>
        private static bool IsIn(List<string> expectedList, object actual)
        {
            Type actualType = actual.GetType();

            if (actualType.IsGenericType && actualType.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsEntireListIn(expectedList, actual);
            }
            else
            {
                return AreSingleValueEqual(expectedList, actual);
            }
        }

        /// <summary>
        /// Determines if all the values in the actual list are in the expected list.
        /// </summary>
        /// <param name="expectedList">A list of expected outcome.</param>
        /// <param name="actual">The actual outcome.</param>
        /// <returns>Whether the list is actually in the expectation.</returns>
        private static bool IsEntireListIn(List<string> expectedList, object actual)
        {
            Type actualType = actual.GetType();

            if (actualType == typeof(List<string>))
            {
                var actualStrings = (List<string>)actual;

                // An empty actual list is not counted as contained, although every item of it
                // trivially would be.
                if (actualStrings.Count == 0) { return false; }
                foreach (var eachString in actualStrings)
                {
                    // Every actual item must appear in the expected list, ignoring case: ["a","b"]
                    // is in ["A","B","C"], but ["a","d"] is not.
                    if (!expectedList.Contains(eachString, StringComparer.InvariantCultureIgnoreCase))
                    {
                        return false;
                    }
                }
                return true;
            }

            return false;
        }
        #endregion

        #region AnyIn
        /// <summary>
        /// Determines if any element of the actual is in the expected string list.
        /// </summary>
        /// <param name="expectedList">A list of expected outcome.</param>
        /// <param name="actual">The actual outcome.</param>
        /// <returns>Whether any element of the list is actually in the expectation.</returns>
        private static bool IsAnyIn(List<string> expectedList, object actual)
        {
            Type actualType = actual.GetType();

            if (actualType.IsGenericType && actualType.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsAnyItemIn(expectedList, actual);
            }
            else
            {
                return AreSingleValueEqual(expectedList, actual);
            }
        }

        /// <summary>
        /// Determines if any value in the actual list is in the expected list.
        /// </summary>
        /// <param name="expectedList">A list of expected outcome.</param>
        /// <param name="actual">The actual outcome.</param>
        /// <returns>Whether the list is actually in the expectation.</returns>
        private static bool IsAnyItemIn(List<string> expectedList, object actual)
        {
            Type actualType = actual.GetType();

            if (actualType == typeof(List<string>))
            {
                var actualStrings = (List<string>)actual;

                foreach (var eachString in actualStrings)
                {
                    // One actual item found in the expected list is enough; an empty actual list
                    // never matches.
                    if (expectedList.Contains(eachString, StringComparer.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
                return false;
            }

            return false;
        }
        #endregion
        #endregion

        #region Rule operators
        /// <summary>
        /// To represent different numeric comparison relations.
        /// </summary>
        private enum NumericRelation
        {
            Greater,
            GreaterOrEqual,
            Less,
            LessOrEqual,
        }

        /// <summary>
        /// To represent different string comparison relations.
        /// </summary>
        private enum StringRelation
        {
            Contain,
            StartWith,
            EndWith,
            MatchRegex,
        }

        /// <summary>
        /// Check if the actual message satisifes the numeric relation with the rule value.
        /// </summary>
        /// <param name="expected">The expected value.</param>
        /// <param name="actual">The actual value.</param>
        /// <param name="relation">The number relation.</param>
        /// <returns>Whether the actual message satisifes the relation.</returns>
        private static bool NumericCompare(List<string> expected, object actual, NumericRelation relation)
        {
            Type actualType = actual.GetType();
            if (actualType == typeof(DateTime))
            {
                DateTime actualDateTime = (DateTime)actual;
                // Only the first expected value is used; validation requires exactly one value.
                if (GeneralEmailHeaderParser.TryParseDateTime(expected[0], out DateTime expectedDateTime))
                {
                    switch (relation)
                    {
                        case NumericRelation.Greater:
                            return actualDateTime.Ticks > expectedDateTime.Ticks;
                        case NumericRelation.GreaterOrEqual:
                            return actualDateTime.Ticks >= expectedDateTime.Ticks;
                        case NumericRelation.Less:
                            return actualDateTime.Ticks < expectedDateTime.Ticks;
                        case NumericRelation.LessOrEqual:
                            return actualDateTime.Ticks <= expectedDateTime.Ticks;
                        default:
                            return false;
                    }
                }

                return false;
            }
            else if (actualType == typeof(int))
            {
                int actualInt = (int)actual;
                if (int.TryParse(expected[0], out int expectedInt))
                {
                    switch (relation)
                    {
                        case NumericRelation.Greater:
                            return actualInt > expectedInt;
                        case NumericRelation.GreaterOrEqual:
                            return actualInt >= expectedInt;
                        case NumericRelation.Less:
                            return actualInt < expectedInt;
                        case NumericRelation.LessOrEqual:
                            return actualInt <= expectedInt;
                        default:
                            return false;
                    }
                }
                return false;
            }
            else if (actualType == typeof(LfMailImportance))
            {
                var actualLfMailImportance = (LfMailImportance)actual;

                // Importance values are parsed by enum name or number, ignoring case, and compared
                // by their underlying integer values.
                if (Enum.TryParse(expected[0], true, out LfMailImportance expectedLfMailImportance))
                {
                    switch (relation)
                    {
                        case NumericRelation.Greater:
                            return (int)actualLfMailImportance > (int)expectedLfMailImportance;
                        case NumericRelation.GreaterOrEqual:
                            return (int)actualLfMailImportance >= (int)expectedLfMailImportance;
                        case NumericRelation.Less:
                            return (int)actualLfMailImportance < (int)expectedLfMailImportance;
                        case NumericRelation.LessOrEqual:
                            return (int)actualLfMailImportance <= (int)expectedLfMailImportance;
                        default:
                            return false;
                    }
                }
                return false;
            }

            return false;
        }

        /// <summary>
        /// Check if the actual message belongs to the numeric range.
        /// </summary>
        /// <param name="expected">The expected value.</param>
        /// <param name="actual">The actual value.</param>
        /// <returns>Whether the actual message matches the rule.</returns>
        private static bool NumericBetween(List<string> expected, object actual)
        {
            if (expected == null || expected.Count < 2) { return false; }

            Type actualType = actual.GetType();
            if (actualType == typeof(DateTime))
            {
                DateTime actualDateTime = (DateTime)actual;
                if (GeneralEmailHeaderParser.TryParseDateTime(expected[0], out DateTime expectedDateTime0) &&
                    GeneralEmailHeaderParser.TryParseDateTime(expected[1], out DateTime expectedDateTime1))
                {
                    // Bounds may be given in either order and both ends are inclusive: 10 and 5
                    // accept 5 through 10.
                    if (expectedDateTime0.Ticks <= expectedDateTime1.Ticks)
                    {
                        return expectedDateTime0.Ticks <= actualDateTime.Ticks && actualDateTime.Ticks <= expectedDateTime1.Ticks;
                    }
                    else
                    {
                        return expectedDateTime1.Ticks <= actualDateTime.Ticks && actualDateTime.Ticks <= expectedDateTime0.Ticks;
                    }
                }
                return false;
            }
            else if (actualType == typeof(int))
            {
                int actualInt = (int)actual;
                if (int.TryParse(expected[0], out int expectedInt1) && int.TryParse(expected[1], out int expectedInt2))
                {
                    if (expectedInt1 <= expectedInt2)
                    {
                        return expectedInt1 <= actualInt && actualInt <= expectedInt2;
                    }
                    else
                    {
                        return expectedInt2 <= actualInt && actualInt <= expectedInt1;
                    }
                }
                return false;
            }
            else if (actualType == typeof(LfMailImportance))
            {
                var actualLfMailImportance = (LfMailImportance)actual;

                if (Enum.TryParse(expected[0], true, out LfMailImportance expectedLfMailImportance1) &&
                    Enum.TryParse(expected[1], true, out LfMailImportance expectedLfMailImportance2))
                {
                    if ((int)expectedLfMailImportance1 <= (int)expectedLfMailImportance2)
                    {
                        return (int)expectedLfMailImportance1 <= (int)actualLfMailImportance && (int)actualLfMailImportance <= (int)expectedLfMailImportance2;
                    }
                    else
                    {
                        return (int)expectedLfMailImportance2 <= (int)actualLfMailImportance && (int)actualLfMailImportance <= (int)expectedLfMailImportance1;
                    }
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Check if the actual message satisifes the string relation with the rule value.
        /// </summary>
        /// <param name="expectedList">A list of expected values.</param>
        /// <param name="actual">The actual value.</param>
        /// <param name="relation">The string relation.</param>
        /// <returns>Whether the actual message satisifes the relation.</returns>
        private static bool MatchStringRelation(List<string> expectedList, object actual, StringRelation relation)
        {
            if (actual == null) { return false; }

            // The relation takes only the first expected value; validation requires exactly one.
            string expected = expectedList[0];

            Type actualType = actual.GetType();
            if (actualType == typeof(string))
            {
                string actualStr = (string)actual;
                switch (relation)
                {
                    case StringRelation.Contain:
                        return StringContain(expected, actualStr);
                    case StringRelation.StartWith:
                        return StringStartWith(expected, actualStr);
                    case StringRelation.EndWith:
                        return StringEndWith(expected, actualStr);
                    case StringRelation.MatchRegex:
                        return StringMatchRegex(expected, actualStr);
                    default:
                        return false;
                }
            }
            else if (actualType == typeof(List<string>))
            {
                var actualStr = (List<string>)actual;
                switch (relation)
                {
                    case StringRelation.Contain:
                        return ListStringContain(expected, actualStr);
                    case StringRelation.StartWith:
                        return ListStringStartWith(expected, actualStr);
                    case StringRelation.EndWith:
                        return ListStringEndWith(expected, actualStr);
                    case StringRelation.MatchRegex:
                        return ListStringMatchRegex(expected, actualStr);
                    default:
                        return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks if one string contain another case-insensitively.
        /// </summary>
        /// <param name="expected">The expected value.</param>
        /// <param name="actualStr">The actual string value.</param>
        /// <returns>Whether one string contains another sub-string case-insensitively.</returns>
        private static bool StringContain(string expected, string actualStr)
        {
            // A case-insensitive search; an empty expected string matches any string.
            return actualStr.IndexOf(expected, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// Checks if a list string contain another case-insensitively.
        /// </summary>
        /// <param name="expected">The expected value.</param>
        /// <param name="actual">The actual value.</param>
        /// <returns>Whether any item of a list of strings contains another sub-string case-insensitively.</returns>
        private static bool ListStringContain(string expected, List<string> actual)
        {
            if (actual == null || actual.Count < 1) { return false; }

            foreach (var str in actual)
            {
                if (StringContain(expected, str))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Checks if one string start with another case-insensitively.
        /// </summary>
        /// <param name="expected">The expected value.</param>
        /// <param name="actualStr">The actual string value.</param>
        /// <returns>Whether one string begins with another sub-string case-insensitively.</returns>
        private static bool StringStartWith(string expected, string actualStr)
        {
            return actualStr.StartsWith(expected, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Checks if any item in a list of strings starts with another case-insensitively.
        /// </summary>
        /// <param name="expected">The expected value.</param>
        /// <param name="actual">The actual value.</param>
        /// <returns>Whether a list of strings contains items that begins with another sub-string case-insensitively.</returns>
        private static bool ListStringStartWith(string expected, List<string> actual)
        {
            if (actual == null || actual.Count < 1) { return false; }

            foreach (var str in actual)
            {
                if (StringStartWith(expected, str))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if one string ends with another case-insensitively.
        /// </summary>
        /// <param name="expected">The expected value.</param>
        /// <param name="actualStr">The actual string value.</param>
        /// <returns>Whether one string ends with another sub-string case-insensitively.</returns>
        private static bool StringEndWith(string expected, string actualStr)
        {
            return actualStr.EndsWith(expected, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Checks if any item in a list of strings ends with another case-insensitively.
        /// </summary>
        /// <param name="expected">The expected value.</param>
        /// <param name="actual">The actual value.</param>
        /// <returns>Whether a list of strings contains items that ends with another sub-string case-insensitively.</returns>
        private static bool ListStringEndWith(string expected, List<string> actual)
        {
            if (actual == null || actual.Count < 1) { return false; }

            foreach (var str in actual)
            {
                if (StringEndWith(expected, str))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if a string match the regex pattern.
        /// </summary>
        /// <param name="expected">The expected value.</param>
        /// <param name="actualStr">The actual string value.</param>
        /// <returns>Whether the string match the regex pattern.</returns>
        private static bool StringMatchRegex(string expected, string actualStr)
        {
            // The pattern is case-sensitive and unanchored, so it matches anywhere in the string;
            // a null list item would throw here.
            return Regex.IsMatch(actualStr, expected);
        }

        /// <summary>
        /// Checks if any item of a string list matches the regex pattern.
        /// </summary>
        /// <param name="expected">The expected value.</param>
        /// <param name="actual">The actual value.</param>
        /// <returns>Whether any item of a string list matches the regex pattern.</returns>
        private static bool ListStringMatchRegex(string expected, List<string> actual)
        {
            if (actual == null || actual.Count < 1) { return false; }

            foreach (var str in actual)
            {
                if (StringMatchRegex(expected, str))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if the value is empty.
        /// </summary>
        /// <param name="actual">The actual value.</param>
        /// <returns>Whether the value is empty or null.</returns>
        private static bool IsEmpty(object actual)
        {
            // A null header counts as empty, while a value of any type other than string or
            // List<string> never does.
            if (actual == null) { return true; }

            Type actualType = actual.GetType();
            if (actualType == typeof(string))
            {
                return StringIsEmpty((string)actual);
            }
            else if (actualType == typeof(List<string>))
            {
                return ListStringIsEmpty((List<string>)actual);
            }

            return false;

        }

        /// <summary>
        /// Checks if the string is empty.
        /// </summary>
        /// <param name="actualStr">The actual string value</param>
        /// <returns>Whether the string is empty.</returns>
        private static bool StringIsEmpty(string actualStr)
        {
            return string.IsNullOrEmpty(actualStr);
        }

        /// <summary>
        /// Checks if every item in a list of strings are empty.
        /// </summary>
        /// <param name="actual">The actual string value.</param>
        /// <returns></returns>
        private static bool ListStringIsEmpty(List<string> actual)
        {
            // A list counts as empty when it has no items or all of its items are null or empty:
            // ["", null] is empty.
            if (actual == null || actual.Count < 1) { return true; }

            foreach (var str in actual)
            {
                if (!StringIsEmpty(str))
                    return false;
            }
            return true;
        }
        #endregion
    }
}
