/*
 * Binds text template variables to a data source and copies each changed value into an optional
 * input field. Each variable is resolved to a full key path and registered, and each change goes
 * through the base text handling.
 */
using MixedReality.Toolkit.Data;
using TMPro;
using UnityEngine;

public class DataConsumerCustomText : DataConsumerText
{
    [SerializeField]
    private TMP_InputField _inputField;

    protected override void AddVariableKeyPathsForComponent(Component component)
    {
        if (_componentInfoLookup.TryGetValue(component, out ComponentInformation componentInfo))
        {
            IDataSource dataSource = GetBestDataSource(DataSourceTypes[0]);

            foreach (string templateVar in componentInfo.TemplateVars)
            {
                // Without a prefix, the first data source type is used, so every variable resolves
                // against it.
                if (string.IsNullOrEmpty(ResolvedKeyPathPrefix))
                {
                    ResolvedKeyPathPrefix = DataSourceTypes[0];
                }
                string templateVarKeyPath = dataSource.ResolveKeyPath(ResolvedKeyPathPrefix, templateVar);

                componentInfo.AddKeyPathListener(templateVarKeyPath, templateVar);
                AddKeyPathListener(templateVarKeyPath, null);
            }
        }
    }
    protected override void ProcessDataChanged(IDataSource dataSource, string resolvedKeyPath, string localKeyPath, object value, DataChangeType dataChangeType)
    {
        base.ProcessDataChanged(dataSource, resolvedKeyPath, localKeyPath, value, dataChangeType);
        // Ends the change set after each change so the base text is applied at once.
        DataChangeSetEnd(dataSource);

        if (_inputField != null)
        {
            _inputField.text = value.ToString();
            _inputField.MoveToEndOfLine(false, false);
        }
    }
}
