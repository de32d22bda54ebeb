/*
 * A storeroom's id and name with its setting view models, in a list that starts empty.
 */
namespace TellaZa.Common.ViewModels;

public class StoreroomWithSettingsVm
{
    public int Id { get; set; }
    public string Name { get; set; }
    public ICollection<StoreroomSettingVm> Settings { get; set; } = new List<StoreroomSettingVm>();
}
