using System.Collections.Generic;

namespace Obnevio.ImportAgent.Config.Model
{
	/// <summary>
	/// Obnevio Template Definition
	/// </summary>
	public class LFTemplateModel
	{
		/// <summary>
		/// New LF Template Model
		/// </summary>
		/// <param name="displayName">Template DisplayName</param>
		/// <param name="valueName">Template Value Name</param>
		/// <param name="fields">list of LFFielModel</param>
		/// <param name="groupFields">Dict key:group name, value: fields count </param>
		public LFTemplateModel(string displayName, string valueName, List<LFFieldModel> fields, Dictionary<string, int> groupFields)
		{
			// The list and dictionary are kept by reference, so later changes by the caller show
			// through Fields and GroupFieldsDic.
			_displayName = displayName;
			_valueName = valueName;
			_fields = fields;
			_groupFieldsDic = groupFields;
		}
		#region Properties
		public string DisplayName { get { return _displayName; } }

		public string ValueName { get { return _valueName; } }

		public List<LFFieldModel> Fields { get { return _fields; } }

		/// <summary>
		/// Maps a group name to the number of fields in that group.
		/// </summary>
		public Dictionary<string, int> GroupFieldsDic { get { return _groupFieldsDic; } }

		#endregion
		#region Private Varaiables
		private string _displayName;

		private string _valueName;

		private List<LFFieldModel> _fields;

		private Dictionary<string, int> _groupFieldsDic;
		#endregion
	}
}
