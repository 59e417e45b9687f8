/*
 * A WPF window that builds a list of C module names and writes a matching .c and .h file for each
 * one into a chosen folder. The folder picker sets the shared `location` field and unlocks the
 * other controls, so names can only be typed once a folder exists. The Add button or the Enter key
 * sends the typed name through AddToList, which checks it and appends it to Files_List. The
 * Validate button then walks that list and writes the two files per name. The list's contents
 * decide whether Validate is enabled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

namespace AdvancedGenerator
{

    public partial class MainWindow : Window
    {
        /// <summary>
        /// Every input starts disabled and the warning is shown until btnOpenFile_Click accepts a
        /// folder. The "0/256" counter text is only shown until then, when it is replaced by the
        /// limit for that folder.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Add_btn.IsEnabled = false;
            Remove_Btn.IsEnabled = false;
            Validate_Btn.IsEnabled = false;
            FileName_Box.IsEnabled = false;
            Definition_Check.IsEnabled = false;
            warn.Visibility = Visibility.Visible;
            lenght_Lab.Content = "0/256";
        }

        /// <summary>
        /// Folder chosen in the picker, null until one is picked. Paths are built as location + "/"
        /// + name + extension.
        /// </summary>
        public string location;

        public void AddToList()
        {
            // Each failed check clears this flag, but later checks still run, so one attempt can
            // show several dialogs before the name is dropped. An empty box does nothing at all.
            bool ok = true;
            if (FileName_Box.Text != "")
            {
                if (IsContainingSpecialCharacters(FileName_Box.Text))
                {
                    if (MessageBox.Show("Le nom du fichier contient des charactères illégaux. \nRemplacer ces charactères par des underscores \"_\" ?",
                        "Erreur : Caractères illégaux", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        // Cleaning happens before the duplicate and existence checks, so those
                        // checks see the final name. If the user answers No, the name is not added.
                        FileName_Box.Text = RemoveSpecialCharacters(FileName_Box.Text);
                    }
                    else ok = false;
                }
               
                bool alreadyExist = false;
                foreach (var item in Files_List.Items)
                {

                    // The comparison ignores case, because "Foo" and "foo" name the same files on
                    // Windows.
                    if (string.Equals(item.ToString(), FileName_Box.Text, StringComparison.OrdinalIgnoreCase))
                    {
                        alreadyExist = true;
                        break;
                    }
                }
                if (alreadyExist)
                {
                    MessageBox.Show("Le nom du fichier est déjà dans la liste.\nAjout du fichier impossible", "Erreur : Déjà ajouté"); ok = false;
                }
                if (File.Exists(location + "/" + FileName_Box.Text + ".c"))
                {
                    if (MessageBox.Show("Le nom du fichier est déjà dans le dossier.\nSouhaitez-vous le remplacer ?",
                        "Erreur : Déjà créé", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    {
                        ok = false;
                    }
                }
                if (ok)
                {
                    // This runs after any cleaning, so a name such as "!!!" that became "_" is
                    // refused here. A name made only of digits and underscores, like "123_", is
                    // refused too.
                    if (Regex.Matches(FileName_Box.Text, "[a-zA-Z]").Count < 1)
                    {
                        MessageBox.Show("Le nom du fichier ne contient pas de charactère alphanumérique.\nAjout du fichier impossible", "Erreur : Nom vide");
                        return;
                    }

                    // Inserting at index Count appends the name at the end of the list.
                    Files_List.Items.Insert(Files_List.Items.Count, FileName_Box.Text);
                    // Clearing the box raises OnFileNameChange, which resets the counter to 0.
                    FileName_Box.Text = "";
                    Validate_Btn.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Scans both explicit and inherited access rules of the folder. A rule counts only if it
        /// carries every Write bit. Any matching Deny rule overrides Allow rules. With no Allow
        /// rule the result is false.
        /// </summary>
        public static bool HasWritePermissionOnDir(string path)
        {
            var writeAllow = false;
            var writeDeny = false;
            var accessControlList = Directory.GetAccessControl(path);
            if (accessControlList == null)
                return false;
            var accessRules = accessControlList.GetAccessRules(true, true, typeof(SecurityIdentifier));
            if (accessRules == null)
                return false;

            foreach (FileSystemAccessRule rule in accessRules)
            {
                if ((FileSystemRights.Write & rule.FileSystemRights) != FileSystemRights.Write) continue;

                if (rule.AccessControlType == AccessControlType.Allow)
                    writeAllow = true;
                else if (rule.AccessControlType == AccessControlType.Deny)
                    writeDeny = true;
            }

            return writeAllow && !writeDeny;
        }

        public bool IsContainingSpecialCharacters(string str)
        {
            // Counts the characters that are ASCII letters, digits or underscores. If fewer match
            // than the string's length, at least one character is outside that set. For example,
            // "a-b" gives 2 matches for 3 characters, so it returns true. An empty string gives 0
            // < 0 and returns false. Accented letters such as "é" count as special.
            if(Regex.Matches(str, "[a-zA-Z0-9_]").Count < str.Length)
            {
                return true;
            }
            return false;
        }

        public string RemoveSpecialCharacters(string str)
        {
            // Each run of disallowed characters becomes a single underscore, so "a--b c" becomes
            // "a_b_c".
            return Regex.Replace(str, "[^a-zA-Z0-9_]+", "_", RegexOptions.Compiled);
        }

        private void OnAddButtonClick(object sender, RoutedEventArgs e)
        {
            AddToList();
        }

        private void OnRemoverButtonClick(object sender, RoutedEventArgs e)
        {
            // The selection is copied first, because removing items while enumerating
            // SelectedItems would change the collection being looped over. Remove works by value
            // on the string items. AddToList keeps the names unique, so each copy maps to one
            // entry.
            List<string> itemsToRemove = Files_List.SelectedItems.OfType<string>().ToList();
            foreach (string item in itemsToRemove)
                Files_List.Items.Remove(item);

            // Validate stays enabled only while at least one name is listed.
            if(Files_List.Items.Count == 0)
            {
                Validate_Btn.IsEnabled = false;
            } else
            {
                Validate_Btn.IsEnabled = true;
            }
        }

        private void btnOpenFile_Click(object sender, RoutedEventArgs e)
        {
            CommonOpenFileDialog dlg = new CommonOpenFileDialog();
            dlg.IsFolderPicker = true;
            // Cancelling the dialog leaves `location` and every control as they were.
            if (dlg.ShowDialog() == CommonFileDialogResult.Ok)
            {
                location = dlg.FileName;
                if (location != "")
                {
                    textBlock.Text = location;
                    Add_btn.IsEnabled = true;
                    Remove_Btn.IsEnabled = true;
                    FileName_Box.IsEnabled = true;
                    Definition_Check.IsEnabled = true;
                    warn.Visibility = Visibility.Hidden;
                    lenght_Lab.Content = FileName_Box.Text.Length.ToString() + "/" + (260 - location.Length - 4).ToString();
                    // The limit is 260 minus the folder length minus 4 (separator, ".c" and the
                    // final null). For example, a folder "C:\src" (6 characters) leaves 250
                    // characters for the name. The counter label and MaxLength use the same formula
                    // so they agree.
                    FileName_Box.MaxLength = 260 - location.Length - 4;
                    // Choosing a deeper folder can lower the limit below the text already typed,
                    // so that text is cut to fit the new MaxLength.
                    if(FileName_Box.Text.Length > FileName_Box.MaxLength)
                    {
                        FileName_Box.Text = FileName_Box.Text.Substring(0, FileName_Box.MaxLength);
                    }
                } 
            }

        }

        private void OnValidateButtonClick(object sender, RoutedEventArgs e)
        {
            // Checked again at write time, because the folder may have been removed or renamed
            // since it was picked.
            if (Directory.Exists(location))
            {
                try
                {
                    for (int i = 0; i < Files_List.Items.Count; i++)
                    {
                        var itemName = Files_List.Items[i].ToString();
                        // Windows device names cannot be used as file names, so these are compared
                        // without regard to case. A reserved name only gets a message, and the
                        // loop goes on to the next item.
                        if (!string.Equals(itemName, "con", StringComparison.OrdinalIgnoreCase) &&
                            !string.Equals(itemName, "prn", StringComparison.OrdinalIgnoreCase) &&
                            !string.Equals(itemName, "aux", StringComparison.OrdinalIgnoreCase) &&
                            !string.Equals(itemName, "nul", StringComparison.OrdinalIgnoreCase) &&
                            !string.Equals(itemName, "com0", StringComparison.OrdinalIgnoreCase) &&
                            !string.Equals(itemName, "com1", StringComparison.OrdinalIgnoreCase) &&
                            !string.Equals(itemName, "com2", StringComparison.OrdinalIgnoreCase) &&
                            !string.Equals(itemName, "com3", StringComparison.OrdinalIgnoreCase) &&
                            !string.Equals(itemName, "com4", StringComparison.OrdinalIgnoreCase) &&
                            !string.Equals(itemName, "com5", StringComparison.OrdinalIgnoreCase) &&
                            !string.Equals(itemName, "com6", StringComparison.OrdinalIgnoreCase) &&
                            !string.Equals(itemName, "com7", StringComparison.OrdinalIgnoreCase) &&
                            !string.Equals(itemName, "com8", StringComparison.OrdinalIgnoreCase) &&
                            !string.Equals(itemName, "com9", StringComparison.OrdinalIgnoreCase) &&
                            !string.Equals(itemName, "lpt0", StringComparison.OrdinalIgnoreCase) &&
                            !string.Equals(itemName, "lpt1", StringComparison.OrdinalIgnoreCase) &&
                            !string.Equals(itemName, "lpt2", StringComparison.OrdinalIgnoreCase) &&
                            !string.Equals(itemName, "lpt3", StringComparison.OrdinalIgnoreCase) &&
                            !string.Equals(itemName, "lpt4", StringComparison.OrdinalIgnoreCase) &&
                            !string.Equals(itemName, "lpt5", StringComparison.OrdinalIgnoreCase) &&
                            !string.Equals(itemName, "lpt6", StringComparison.OrdinalIgnoreCase) &&
                            !string.Equals(itemName, "lpt7", StringComparison.OrdinalIgnoreCase) &&
                            !string.Equals(itemName, "lpt8", StringComparison.OrdinalIgnoreCase) &&
                            !string.Equals(itemName, "lpt9", StringComparison.OrdinalIgnoreCase))
                        {
                            // The .c file holds a single line that includes its own header, for
                            // example `#include "foo.h"` for "foo".
                            string[] lines = { "#include \"" + Files_List.Items[i].ToString() + ".h\"" };
                            // StreamWriter replaces any existing file. Consent to overwrite was
                            // asked earlier, when the name was added.
                            using (StreamWriter writer = new StreamWriter(location + "/" + Files_List.Items[i].ToString() + ".c"))
                            {
                                foreach (string line in lines)
                                {
                                    writer.WriteLine(line);
                                }
                            }
                            List<string> Hlines = new List<string>();
                            // Both branches write an include guard named after the file, such as
                            // `#ifndef foo__H` / `#define foo__H`. When the box is ticked, the
                            // guard also wraps an include of "definitions.h". The empty line
                            // leaves room for declarations.
                            if ((bool)Definition_Check.IsChecked)
                            {
                                Hlines.Add("#ifndef " + Files_List.Items[i].ToString() + "__H");
                                Hlines.Add("#define " + Files_List.Items[i].ToString() + "__H");
                                Hlines.Add("#include \"definitions.h\"");
                                Hlines.Add("");
                                Hlines.Add("#endif");
                            } else
                            {
                                Hlines.Add("#ifndef " + Files_List.Items[i].ToString() + "__H");
                                Hlines.Add("#define " + Files_List.Items[i].ToString() + "__H");
                                Hlines.Add("");
                                Hlines.Add("#endif");
                            }
                            using (StreamWriter writer = new StreamWriter(location + "/" + Files_List.Items[i].ToString() + ".h"))
                            {
                                foreach (string line in Hlines)
                                {
                                    writer.WriteLine(line);
                                }
                            }
                        }
                        else
                        {
                            MessageBox.Show("Nom de fichier \"" + itemName
                            + "\" interdit par windows.\nCréation du fichier impossible", "Erreur : Nom de fichier réservé");
                        }
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    // An exception ends the whole loop. Files already written for earlier names
                    // stay on disk, and later names are not written.
                    MessageBox.Show("Vous n'avez pas les droits pour écrire dans ce dossier.\nCréation des fichiers impossible", "Erreur : Droits d'accès insufisants");
                }
                catch (IOException)
                {
                    // This covers failures such as a path that is too long or a file held open by
                    // another program. Writing stops at the first one.
                    MessageBox.Show("Un fichier n'a pas pu être écrit (chemin trop long ou fichier utilisé par un autre programme).\nCréation des fichiers interrompue", "Erreur : Écriture impossible");
                }

            }
            else
            {
                MessageBox.Show("Le répertoire est inaccessible ou n'existe pas.\nCréation des fichiers impossible", "Erreur : Dossier corrompu");
            }
        }


        private void OnFileNameChange(object sender, TextChangedEventArgs e)
        {
            // The label can still be null if the event fires while InitializeComponent is building
            // the window. User edits only happen after a folder is picked, because the box stays
            // disabled until then.
            if(lenght_Lab != null)
            {
                lenght_Lab.Content = FileName_Box.Text.Length.ToString() + "/" + (260 - location.Length - 4).ToString();
            }
            
        }

        private void OnTextKeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Enter in the name box adds the name just like the Add button does.
            if(e.Key == Key.Return)
            {
                AddToList();
            }
        }
    }
}
