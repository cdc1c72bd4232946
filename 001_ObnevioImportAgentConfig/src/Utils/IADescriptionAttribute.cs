using System;
using System.Linq;

namespace Obnevio.ImportAgent.Config.Utils
{
#pragma warning disable 618
    /// <summary>
    /// extends the Description attribute to use localized resource strings
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    sealed class IADescriptionAttribute : System.ComponentModel.DescriptionAttribute
    {
        /// <summary>
        /// The resource lookup runs once; later reads return the cached localized text.
        /// </summary>
        private bool _replaced;

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="stringId">the string ID of the description</param>
        public IADescriptionAttribute(String stringId)
            : base(stringId)
        { }

        /// <summary>
        /// Description property
        /// </summary>
        public override string Description
        {
            get
            {
                if (!_replaced)
                {
                    // The key given to the constructor is replaced by its localized string in the
                    // stored value.
                    DescriptionValue = ResourceUtil.GetString(base.Description);
                    _replaced = true;
                }
                return base.Description;
            }
        }
    }
}
