/*
 * View model for one storeroom setting whose choices arrive as a JSON string. Setting OptionsJson
 * parses the text into Options straight away. SelectedOption then finds the option whose Value
 * equals the current Value.
 */
using System.Text.Json;

namespace TellaZa.Common.ViewModels;

public class StoreroomSettingVm
{
    public int DefId { get; set; }
    public string DataType { get; set; }
    public string Label { get; set; }
    public string? Hint { get; set; }
    public string? Unit { get; set; }

    private string optionsJson;

    public string? OptionsJson
    {
        get => optionsJson;
        set => SetOptionsJson(value);
    }
    
    public string? Value { get; set; }
    public bool Locked { get; set; }

    public List<SettingOptionVm>? Options { get; private set; }
    
    /// <summary>
    /// Null when Options is null or no option matches. The comparison is ordinal and
    /// case-sensitive.
    /// </summary>
    public SettingOptionVm? SelectedOption =>
        Options?.FirstOrDefault(o => o.Value == Value);
    
    // When the OptionsJson changes automatically
    // parse the JSON into the Options list
    private void SetOptionsJson(string? value)
    {
        this.optionsJson = value;
        // A null string clears Options, so choices parsed from earlier JSON do not linger.
        if (optionsJson == null)
        {
            this.Options = null;
            return;
        }
        
        try
        {
            // The default serializer options match property names case-sensitively, so keys must
            // be exactly Value, Label and Hint, and other keys leave those properties unset. The
            // JSON text null yields a null list.
            this.Options = JsonSerializer.Deserialize<List<SettingOptionVm>>(optionsJson);
        }
        catch (Exception ex)
        {
            // optionsJson was assigned before parsing, so after this throw OptionsJson holds the
            // rejected text while Options keeps its earlier list.
            throw new Exception("Invalid JSON passed to ViewModel OptionsJson property", ex);
        }
    }

    public int? MinValue { get; set; }
    
    public int? MaxValue { get; set; }
}
