/*
 * Clears an output path before something is written there, asking the user on the AutoCAD command
 * line before deleting an existing file. DelFileIfExists checks the path and, only if a file is
 * present, calls GetUserConfirmation, which keeps prompting on the active document's editor until
 * it gets a yes, a no or a cancel.
 */
using System;
using System.Text;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using DocumentApp = Autodesk.AutoCAD.ApplicationServices.Application;
using System.IO;

namespace JalbeZo
{
    public class FileOperations
    {
        /// <summary>
        /// Returns true when the path is free afterwards, either because no file was there or
        /// because it was deleted, and false when the user declined or an exception occurred;
        /// errMsg carries a message in every outcome, success included.
        /// </summary>
        public static bool DelFileIfExists(string fileName, out string errMsg)
        {
            errMsg = null;

            try
            {
                // Check if the file exists
                if (!File.Exists(fileName))
                {
                    errMsg = $"File '{fileName}' does not exist.";
                    return true;
                }

                // File exists, ask the user for confirmation
                bool userConfirmed = GetUserConfirmation($"File '{fileName}' exists. Do you want to delete it? (Y/N): ");
                if (userConfirmed)
                {
                    // Delete the file
                    try
                    {
                        File.Delete(fileName);
                        errMsg = $"File '{fileName}' deleted successfully.";
                        return true; // Successfully deleted the file
                    }
                    catch (Exception ex)
                    {
                        errMsg = $"Failed to delete file '{fileName}': {ex.Message}";
                        return false; // Failed to delete the file
                    }
                }
                else
                {
                    errMsg = $"User declined to delete file '{fileName}'.";
                    return false; // User declined to delete the file
                }
            }
            catch (Exception ex)
            {
                errMsg = $"Error while checking/deleting file '{fileName}': {ex.Message}";
                return false; // An error occurred while checking/deleting the file
            }
        }

        private static bool GetUserConfirmation(string message)
        {
            Editor editor = DocumentApp.DocumentManager.MdiActiveDocument.Editor;

            while (true)
            {
                // Input is trimmed and upper-cased, so " yes " becomes "YES" and counts as yes;
                // any other text prompts again, while Esc or any non-OK status ends the loop and
                // is treated as no.
                PromptResult result = editor.GetString(message);

                if (result.Status == PromptStatus.OK)
                {
                    var input = result.StringResult.Trim().ToUpper();

                    if (input == "Y" || input == "YES")
                        return true;
                    else if (input == "N" || input == "NO")
                        return false;

                    editor.WriteMessage("\nPlease enter Y or N.");
                }
                else
                {
                    break; // User canceled the prompt
                }
            }

            return false; // Default to 'N' if the user cancels the prompt
        }
    }
}
