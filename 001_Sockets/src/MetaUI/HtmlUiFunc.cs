using System;
using System.Globalization;
using System.Linq;
using Seldevel.ViewModel;

namespace MetaUI
{
    public static class HtmlUiFunc
    {
        /// <summary>
        /// Applies a web page's changes to the view model's settings. A change to a setting that
        /// neither the settings nor their traits know raises MissingSettingException; a change
        /// naming a configuration the settings lack adds that configuration first, so a page can
        /// save the configuration that cloneconfig or createnewconfig gave it. Changes to
        /// configurations are applied before the others, so a default may name a new one.
        /// </summary>
        public static void ApplyChangesForWeb(SettingsViewModel vm, WebChanges changes)
        {
            if (changes?.Changes == null)
                return;

            foreach (var change in changes.Changes.OrderBy(c => vm.IsConfigurationPath(c.Path) ? 0 : 1))
            {
                var trait = vm.TraitTree.Find(change.Path);
                if (trait == null || trait.Type == TraitType.Group || trait.Type == TraitType.List)
                    throw new MissingSettingException(change.Path);

                var setting = vm.Settings.Find(change.Path) ?? vm.AddConfigurationFor(change.Path);
                setting.Value = CheckValue(vm, change.Path, trait, change.Value);
            }
        }

        static string CheckValue(SettingsViewModel vm, string path, MetaTrait trait, string value)
        {
            switch (trait.Type)
            {
                case TraitType.Number:
                    if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number) || number < (trait.Min ?? int.MinValue))
                        throw new ArgumentException(path + ": " + value);
                    return number.ToString(CultureInfo.InvariantCulture);

                case TraitType.Choice:
                    var choice = trait.Choices?.FirstOrDefault(c => c.Value == value);
                    if (choice == null)
                        throw new ArgumentException(path + ": " + value);
                    if (choice.RequiredLicenseMode > vm.LicenseMode)
                        throw new UnauthorizedAccessException(path + ": " + value + " needs " + choice.RequiredLicenseMode);
                    return value;

                default:
                    return value ?? string.Empty;
            }
        }
    }
}
