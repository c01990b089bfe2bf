using System;

namespace EVTARA.FIT.Applications
{
    [Flags]
    public enum MessageBoxResponse : byte
    {
        None = 0,
        OK = (1 << 0),
        Ok = OK,
        Okay = OK,
        Close = OK,
        Cancel = (1 << 1),
        Yes = (1 << 2),
        No = (1 << 3),

        OKCancel = OK | Cancel,
        YesNo = Yes | No,
        YesNoCancel = Yes | No | Cancel
    }

    public enum MessageBoxType
    {
        Normal,
        Information = Normal,
        Warning,
        Error,
        Question,
    }    

    public interface IMessageBoxService
    {
        /// <param name="message"> 
        /// A <see cref="string"/> containing the message that is being shown.  
        /// </param>        
        /// <param name="caption"> 
        /// A <see cref="string"/> containing the caption that is being used for this message box.  
        /// </param>
        /// <param name="possibleResponses"> 
        /// A <see cref="MessageBoxResponse"/> that sets the response options to be 
        /// used for this message box.  
        /// </param>
        /// <param name="messageBoxType"> 
        /// A <see cref="MessageBoxType"/> that sets the message box type to be 
        /// used for this message box.  
        /// </param>
        MessageBoxResponse Show(string message,
                                string caption,
                                MessageBoxResponse possibleResponses,
                                MessageBoxType messageBoxType);
    }

    public interface IMessageBoxServiceEx : IMessageBoxService
    {                
        /// <param name="message"> 
        /// A <see cref="string"/> containing the message that is being shown.  
        /// </param>        
        /// <param name="caption"> 
        /// A <see cref="string"/>containing the caption that is being used for this message box.  
        /// </param>
        /// <param name="doNotShowAgainText"> 
        /// A <see cref="string"/>containing the text that appears next to the warning checkbox.  
        /// </param>
        /// <param name="doNotShowAgain"> 
        /// A <see cref="bool"/>  that returns weather the file should prompt warning.
        /// </param>        
        /// <param name="possibleResponses"> 
        /// A <see cref="MessageBoxResponse"/> that sets the response options to be 
        /// used for this message box.  
        /// </param>        
        MessageBoxResponse Show(string message,
                                string caption,
                                string doNotShowAgainText,
                                ref bool doNotShowAgain,
                                MessageBoxResponse possibleResponses);
    }
}
