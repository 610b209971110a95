/*
 * Opens a dialog for managing the project's CSV import templates: listing, importing, exporting,
 * deleting and replacing them. Each stored template is wrapped in a NameItemModel to become a list
 * item. The dialog gets callbacks that unwrap each item back to its ProtoWithName and pass the
 * operation to the project's CSVTemplatesProvider.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CsvHelper.Configuration;
using DipsAPI;
using DipsProject.ViewModels;
using LORRAVIA.CommonCode;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Dynamic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace DipsProject.ImportCSV
{
    public static class CSVTemplateManagementHelper
    {
        /// <summary>
        /// Shows a dialog for managing import CSV templates. Allows import, export, & deletion of entries.
        /// </summary>
        /// <param name="project">The DIPS project containing the back-end templates provider</param>
        /// <param name="dialogLauncher">Implements how to launch the dialog</param>
        /// <param name="onDialogClosing">Optional callback to invoke when the dialog is closing</param>
        public static void ShowTemplateManagementDialog(Project project, IDialogLauncher dialogLauncher, Action? onDialogClosing = null)
        {
            // Without a provider there is nothing to manage, so no dialog is shown and
            // onDialogClosing is never called.
            if (project.CSVTemplatesProvider is null)
            {
                return;
            }

            var dialog = new TemplateListDialogVM(
                project.CSVTemplatesProvider.Templates.Select((t) => new NameItemModel<ImportCSVTemplate>(t)).ToList(),
                (string filePath) =>
                {
                    // The imported template is wrapped the same way as the initial items, so the
                    // later callbacks can cast it back.
                    return new NameItemModel<ImportCSVTemplate>(project.CSVTemplatesProvider.ImportFromFile(filePath));
                },
                (IHaveName item, string filePath) =>
                {
                    // This cast assumes every item the dialog hands back is a NameItemModel of
                    // ImportCSVTemplate; any other IHaveName throws InvalidCastException.
                    ProtoWithName<ImportCSVTemplate> template = ((NameItemModel<ImportCSVTemplate>)item).ProtoWithName;
                    project.CSVTemplatesProvider.ExportToFile(template, filePath);
                },

                (IHaveName item) =>
                {
                    ProtoWithName<ImportCSVTemplate> template = ((NameItemModel<ImportCSVTemplate>)item).ProtoWithName;
                    project.CSVTemplatesProvider.Remove(template);
                },
                (IHaveName oldItem, IHaveName newItem) =>
                {
                    // Both the old and the new item must be wrapped templates for Replace to
                    // receive matching ProtoWithName values.
                    ProtoWithName<ImportCSVTemplate> oldTemplate = ((NameItemModel<ImportCSVTemplate>)oldItem).ProtoWithName;
                    ProtoWithName<ImportCSVTemplate> newTemplate = ((NameItemModel<ImportCSVTemplate>)newItem).ProtoWithName;
                    project.CSVTemplatesProvider.Replace(oldTemplate, newTemplate);
                },
                ".dipsimportcsvtpl"
            );

            if (onDialogClosing != null)
            {
                // The handler is attached before the dialog is shown, so it is in place when the
                // dialog closes.
                dialog.Closing += (object? o, EventArgs e) => onDialogClosing();
            }

            dialogLauncher.ShowDialog(dialog, true, false);
        }
    }
}
