/*
 * Describes the contact and preference fields of a quote request. Because it extends
 * IDataErrorInfo, each property can also report a validation message. ShouldValidate is a settable
 * flag that sits beside these fields.
 */
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public interface IQuoteRequestModel : IDataErrorInfo
    {
        string Name 
        { get; set; }
        
        string Email 
        { get; set; }
        
        string Phone 
        { get; set; }
        
        string Company 
        { get; set; }
        
        string SalesRep 
        { get; set; }

        /// <summary>
        /// Stored separately from the email and phone flags below, so all three can be set on their
        /// own.
        /// </summary>
        bool AllowContact
        { get; set; }

        bool ContactByEmail
        { get; set; }

        bool ContactByPhone
        { get; set; }

        bool ShouldValidate
        { get; set; }
    }
}
