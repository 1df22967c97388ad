using Microsoft.Win32;
using System;
using System.Windows.Forms;

namespace common
{
    public class MessageBoxWrapper
    {
        /// <summary>
        /// Carries the strings the registered custom dialog needs; MessageName is the registry
        /// value name for the "don't show again" flag.
        /// </summary>
        public struct MsgTexts
        {
            public string Text;
            public string Caption;
            public string CheckBoxText;
            public string MessageName;
        
            public MsgTexts(string text, string caption, string checkBoxText, string messageName)
            {
                Text = text;
                Caption = caption;
                CheckBoxText = checkBoxText;
                MessageName = messageName;
            }
        }

        /// <summary>
        /// Null until setShowMessageBoxFunc is called; while null, every MessageBox overload falls
        /// back to the system dialog and icons and default buttons apply only there.
        /// </summary>
        private static Func<MsgTexts, MessageBoxButtons, DialogResult> s_funcShowMBox = null;

        /// <summary>
        /// Passing null restores the system dialog for all later calls; the last registered
        /// function replaces any earlier one.
        /// </summary>
        public static void setShowMessageBoxFunc(Func<MsgTexts, MessageBoxButtons, DialogResult> MessageBoxShowFunction)
        {
            s_funcShowMBox = MessageBoxShowFunction;
        }

        /// <summary>
        /// These names are the registry value names under the per-user key; renaming one orphans
        /// the stored flag so the message shows again.
        /// </summary>
        public static string c_fileLoadingError = "FileLoadingError";
        public static string c_fileDuplicateError = "fileDuplicateError";
        public static string c_mainAttrError = "mainAttrError";
        public static string c_generalAttrError = "generalAttrError";
        public static string c_getGamesListError = "getGamesListError";
        public static string c_getSpecificGameError = "getSpecificGameError";
        public static string c_getRenderingGpuForGameError = "getRenderingGpuForGameError";
        public static string c_getExactNameForGameError = "getExactNameForGameError";
        public static string c_findAndCorrectGameNodeError = "findAndCorrectGameNodeError";
        public static string c_isAttrSameAsDefaultError  = "isAttrSameAsDefaultError";
        public static string c_removeAttribFromTreeError = "removeAttribFromTreeError";
        public static string c_disablingVirtuMsgBox = "disablingVirtuMsgBox";
        public static string c_dynamicPowerPopupClicked = "dynamicPowerPopupClicked";
        public static string c_restoreToDefaultMsgBox = "restoreToDefaultMsgBox";
        public static string c_badFriendlyNameError = "badFriendlyNameError";
        public static string c_gameAlreadyExistError = "gameAlreadyExistError";
        public static string c_friendlyNameAlreadyExistError = "friendlyNameAlreadyExistError";
        public static string c_applicationAlreadyExistError = "applicationAlreadyExistError";
        public static string c_licenseDisableMsgBox = "licenseDisableMsgBox";
        public static string c_removeGameButtonClickMsgBox = "removeGameButtonClickMsgBox";

        public static string c_popUpAndDisableVirtu = "popUpAndDisableVirtu";

        public static string c_corruptFileError = "corruptFileError";
        public static string c_keyNotFoundInXmlError = "keyNotFoundInXmlError";
        public static string c_replaceLicenseMsgBox = "replaceLicenseMsgBox";
        public static string c_successfullActivation = "successfullActivation";
        public static string c_activationError = "activationError";
        public static string c_activationKeyFormatError = "activationKeyFormatError";

        /// <summary>
        /// function will return if the message box can be shown or not
        /// </summary>
        /// <param name="messageBoxName">name of messagebox-type</param>
        /// <returns>true if the message box should be shown, false otherwise</returns>
        public static bool shouldShowMessageBox(string messageBoxName)
        {
            // CreateSubKey opens the key or creates it, so both reading and writing work on a user
            // profile that has never stored a flag.
            RegistryKey driverKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\SynoZo\\MiviFen", RegistryKeyPermissionCheck.ReadWriteSubTree);

            bool result = true;
            // The cast requires the stored value to be a string; a value written with another
            // registry type would throw here rather than read as shown or hidden.
            string Value = (string)driverKey.GetValue(messageBoxName);
            // A missing entry means the message was never suppressed: the flag is written as
            // shown, so the first query for any name creates it.
            if (Value == null)
            {
                driverKey.SetValue(messageBoxName, utils.parseBool(result));
            }
            else
            {
                // Only an exact "1" means shown; any other stored string, including "0",
                // suppresses the message.
                result = Value == "1";
            }

            // Closed before logging so the handle is not held while the logger runs; an exception
            // from GetValue or SetValue above skips this close.
            driverKey.Close();
            Logger.Instance.write("shouldShowMessageBox of " + messageBoxName + " will return: " + result);
            return result;
        }


        /// <summary>
        /// this function sets whether a messageBox should be shown or not
        /// </summary>
        /// <param name="messageBoxName">name of messagebox-type</param>
        /// <param name="value">true for it to be shown</param>
        public static void sethowMessageBox(string messageBoxName, bool value)
        {
            RegistryKey driverKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\SynoZo\\MiviFen", RegistryKeyPermissionCheck.ReadWriteSubTree);
            // Stored through utils.parseBool, the same conversion shouldShowMessageBox writes for
            // a new entry, so both paths keep one string format for the "1" check.
            driverKey.SetValue(messageBoxName, utils.parseBool(value));
            driverKey.Close();
            Logger.Instance.write("sethowMessageBox of " + messageBoxName + " is set to " + utils.parseBool(value));
        }


        /// <summary>
        /// this function sets all the message boxes to be shown
        /// </summary>
        public static void resetAllMessageBoxes()
        {
            // Each name needs its own call here; a new message constant not added to this list
            // keeps its suppression after a reset.
            sethowMessageBox(MessageBoxWrapper.c_fileLoadingError, true);
            sethowMessageBox(MessageBoxWrapper.c_fileDuplicateError, true);
            sethowMessageBox(MessageBoxWrapper.c_mainAttrError, true);
            sethowMessageBox(MessageBoxWrapper.c_generalAttrError, true);
            sethowMessageBox(MessageBoxWrapper.c_getGamesListError, true);
            sethowMessageBox(MessageBoxWrapper.c_getSpecificGameError, true);
            sethowMessageBox(MessageBoxWrapper.c_getRenderingGpuForGameError, true);
            sethowMessageBox(MessageBoxWrapper.c_getExactNameForGameError, true);
            sethowMessageBox(MessageBoxWrapper.c_findAndCorrectGameNodeError, true);
            sethowMessageBox(MessageBoxWrapper.c_isAttrSameAsDefaultError, true);
            sethowMessageBox(MessageBoxWrapper.c_removeAttribFromTreeError, true);
            sethowMessageBox(MessageBoxWrapper.c_disablingVirtuMsgBox, true);
            sethowMessageBox(MessageBoxWrapper.c_dynamicPowerPopupClicked, true);
            sethowMessageBox(MessageBoxWrapper.c_restoreToDefaultMsgBox, true);
            sethowMessageBox(MessageBoxWrapper.c_badFriendlyNameError, true);
            sethowMessageBox(MessageBoxWrapper.c_gameAlreadyExistError, true);
            sethowMessageBox(MessageBoxWrapper.c_friendlyNameAlreadyExistError, true);
            sethowMessageBox(MessageBoxWrapper.c_applicationAlreadyExistError, true);
            sethowMessageBox(MessageBoxWrapper.c_licenseDisableMsgBox, true);
            sethowMessageBox(MessageBoxWrapper.c_removeGameButtonClickMsgBox, true);
            sethowMessageBox(MessageBoxWrapper.c_popUpAndDisableVirtu, true);
            sethowMessageBox(MessageBoxWrapper.c_corruptFileError, true);
            sethowMessageBox(MessageBoxWrapper.c_keyNotFoundInXmlError, true);
            sethowMessageBox(MessageBoxWrapper.c_replaceLicenseMsgBox, true);
            sethowMessageBox(MessageBoxWrapper.c_successfullActivation, true);
            sethowMessageBox(MessageBoxWrapper.c_activationError, true);
            sethowMessageBox(MessageBoxWrapper.c_activationKeyFormatError, true);
        }


        /// <summary>
        /// Wrapper function for MessageBox.Show
        /// </summary>
        /// <param name="text"></param>
        /// <param name="caption"></param>
        /// <param name="checkBoxText">Text shown in the checkbox. if empty, checkbox does not appear</param>
        /// <param name="messageName">Name stored in filing to determine if checkbox should be set. if empty, normal messagebox is shown</param>   
        /// <param name="buttons"></param>
        /// <param name="icon"></param>
        /// <returns>
        /// DialogResult of the passed messagebox
        /// </returns>
        public static DialogResult MessageBox(string text, string caption, string checkBoxText, string messageName, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            //if no Show function registered, use simple system message box
            if (s_funcShowMBox == null)
            {
                // The system dialog has no checkbox, so checkBoxText and messageName are dropped
                // on this path.
                return System.Windows.Forms.MessageBox.Show(text, caption, buttons, icon);
            }

            // Unlike the icon-less name-less overloads, text and caption are passed through
            // unswapped; only the overloads without checkBoxText swap them.
            MsgTexts texts = new MsgTexts(text, caption, checkBoxText, messageName);
            return s_funcShowMBox(texts, buttons);
        }

        /// <summary>
        /// Wrapper function for MessageBox.Show
        /// </summary>
        /// <param name="text"></param>
        /// <param name="caption"></param>
        /// <param name="buttons"></param>
        /// <param name="icon"></param>
        /// <returns>
        /// DialogResult of the passed messagebox
        /// </returns>
        public static DialogResult MessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {   
            //if no Show function registered, use simple system message box
            if (s_funcShowMBox == null)
            {
                return System.Windows.Forms.MessageBox.Show(text, caption, buttons, icon);
            }

            //if we are using the Custom message box, we need to switch the caption and the text.
            MsgTexts texts = new MsgTexts(caption, text, "Never show this message again", "");
            return s_funcShowMBox(texts, buttons);
        }

        /// <summary>
        /// Wrapper function for MessageBox.Show
        /// </summary>
        /// <param name="text"></param>
        /// <param name="caption"></param>
        /// <param name="checkBoxText">Text shown in the checkbox. if empty, checkbox does not appear</param>
        /// <param name="messageName">Name stored in filing to determine if checkbox should be set. if empty, normal messagebox is shown</param>        
        /// <param name="buttons"></param>
        /// <returns>
        /// DialogResult of the passed messagebox
        /// </returns>
        public static DialogResult MessageBox(string text, string caption, string checkBoxText, string messageName, MessageBoxButtons buttons)
        {   
            //if no Show function registered, use simple system message box
            if (s_funcShowMBox == null)
            {
                // No icon is passed because this overload takes none.
                return System.Windows.Forms.MessageBox.Show(text, caption, buttons);
            }

            MsgTexts texts = new MsgTexts(text, caption, checkBoxText, messageName);
            return s_funcShowMBox(texts, buttons);
        }

        /// <summary>
        /// Wrapper function for MessageBox.Show
        /// </summary>
        /// <param name="text"></param>
        /// <param name="caption"></param>
        /// <param name="buttons"></param>
        /// <param name="icon"></param>
        /// <param name="defaultButton"></param>
        /// <returns>
        /// DialogResult of the passed messagebox
        /// </returns>
        public static DialogResult MessageBox(string text, string caption,
            MessageBoxButtons buttons,
            MessageBoxIcon icon,
            MessageBoxDefaultButton defaultButton)
        {   
            //if no Show function registered, use simple system message box
            if (s_funcShowMBox == null)
            {
                // The default button is honoured only by the system dialog; the custom function
                // receives just texts and buttons.
                return System.Windows.Forms.MessageBox.Show(text, caption, buttons, icon, defaultButton);
            }

            //if we are using the Custom message box, we need to switch the caption and the text.
            MsgTexts texts = new MsgTexts(caption, text, "Never show this message again", "");
            return s_funcShowMBox(texts, buttons);
        }

        /// <summary>
        /// Wrapper function for MessageBox.Show
        /// </summary>
        /// <param name="text"></param>
        /// <param name="caption"></param>
        /// <returns>
        /// DialogResult of the passed messagebox
        /// </returns>
        public static DialogResult MessageBox(string text, string caption)
        {
            //if no Show function registered, use simple system message box
            if (s_funcShowMBox == null)
            {
                return System.Windows.Forms.MessageBox.Show(text, caption);
            }

            // Same text/caption swap as the other custom paths, but with empty checkbox text and
            // message name, and buttons fixed to OK.
            MsgTexts texts = new MsgTexts(caption, text, "", "");
            return s_funcShowMBox(texts, MessageBoxButtons.OK);
        }
    }
}
