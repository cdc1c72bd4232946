/*
 * Markup extensions that give XAML arrays of value and description pairs for the DocHandling and
 * MetadataHandling enums, with some members left out. Each description comes from the member's
 * [Description] attribute through DescriptionUtil, so every member must carry one, and entries
 * keep the order of Enum.GetValues.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using Obnevio.ImportAgent.Config.Model;
using Obnevio.ImportAgent.Config.Utils;

namespace Obnevio.ImportAgent.Config.WPF
{
    class IAExisingDocHandlingEnumExtension : MarkupExtension
    {
        static readonly private Type enumType = typeof(DocHandling);

        public IAExisingDocHandlingEnumExtension() { }
 
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var members = Enum.GetValues(enumType)
              .Cast<DocHandling>()
              .Select(type => new DocHandlingEnumMember {
                  Value = type,
                  Description = DescriptionUtil.GetDescription(enumType, type.ToString()) })
              .ToList();

            // CreateNewDoc is removed after the list is built, so it never appears among the
            // choices.
            members.RemoveAll(r => r.Value == DocHandling.CreateNewDoc);

            return members.ToArray();
        }
    }

    /// <summary>
    /// Item type for bindings: Description is the display text and Value is the enum member it
    /// stands for.
    /// </summary>
    public class DocHandlingEnumMember
    {
        public string Description { get; set; }
        public DocHandling Value { get; set; }
    }

    class IAExisingMetadataHandlingEnumExtension : MarkupExtension
    {
        static readonly private Type enumType = typeof(MetadataHandling);
        
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var members = Enum.GetValues(enumType)
              .Cast<MetadataHandling>()
              .Select(type => new MetadatHandlingEnumMember {
                  Value = type,
                  Description = DescriptionUtil.GetDescription(enumType, type.ToString()) })
              .ToList();

            // NotModifyExisting and ReplaceMetadata are left out in the same way, and the other
            // members stay in enum order.
            members.RemoveAll(r => r.Value == MetadataHandling.NotModifyExisting);
            members.RemoveAll(r => r.Value == MetadataHandling.ReplaceMetadata);

            return members.ToArray();
        }
    }

    public class MetadatHandlingEnumMember
    {
        public string Description { get; set; }
        public MetadataHandling Value { get; set; }
    }
}
