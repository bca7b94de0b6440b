/*
 * A log entry for a property merge step, holding the property name and both raw values as they
 * were when the entry was made. GenerateLogMessage turns it into text for an addition, a removal
 * or a modification.
 */
using System.Linq;

namespace Unity.Android.Gradle
{
	internal class PropertyMergeInfo : MergeStateInfo
	{
		/// <summary>
		/// Values are read here, so they survive later copies into the property.
		/// </summary>
		internal PropertyMergeInfo(string path, MergeStateInfoEvent infoEvent, BaseProperty property, BaseElement newProperty) : base(path, infoEvent, property, newProperty)
		{
			m_PropertyName = property.GetName();
			m_PreviousValue = property.GetRaw();
			m_NewValue = newProperty.GetRaw();
		}

		internal override string GenerateLogMessage()
		{
			// Dependency lists are compared as joined text, so [1, 2] against [2, 1] counts as a
			// change; an empty list prints as <None>.
			var oldDependencies = m_OldDependencies.Count > 0 ? string.Join(", ", m_OldDependencies) : "<None>";
			var newDependencies = m_NewDependencies.Count > 0 ? string.Join(", ", m_NewDependencies) : "<None>";
			var conflict = Conflict && !Resolved ? "Conflict: " : "";
			switch (Event)
			{
				case MergeStateInfoEvent.Adding:
					return $"{conflict}Adding property: {m_PropertyName} with value: {m_NewValue} to: {Path}";
				case MergeStateInfoEvent.Removing:
					return $"{conflict}Removing property: {m_PropertyName} with value: {m_PreviousValue} from: {Path}";
				// Returns two lines, one line, or an empty string when neither the value nor the
				// dependencies differ; only the value line gets the Conflict prefix.
				case MergeStateInfoEvent.Modifying:
					var outputString = string.Empty;
					if (m_PreviousValue != m_NewValue)
						outputString += $"{conflict}Modifying property: {m_PropertyName} with previous value: {m_PreviousValue} " +
							$"to new value: {m_NewValue} in: {Path}";

					if (oldDependencies != newDependencies)
					{
						if(!string.IsNullOrEmpty(outputString))
							outputString += $"\n";
						outputString += $"Changing element dependencies from elements with IDs: [{oldDependencies}] to: [{newDependencies}]";
					}
					return outputString;
				default:
					return $"Unable to generate log while working with Property: {m_PropertyName} in Element: {Path}";
			}
		}

		private string m_NewValue { get; }
		private string m_PreviousValue { get; }
		private string m_PropertyName { get; }
	}
}
