/*
 * Base class for the audit answer controls. Each control is a LinearLayout that holds its audit
 * item and the response it edits, and it must implement Validate. SetResponse swaps in a new
 * response. Change events are forwarded to the hosting AuditItemActivity for validation.
 * GetAllControlClasses builds the controls an item asks for from its flags.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Widget;
using PellaTra.Activities;
using PellaTra.Db;
using PellaTra.Interfaces;
using PellaTra.Logic;

namespace PellaTra.Controls.AuditControls
{
    public abstract class AuditControlBase : LinearLayout, IAuditControl
    {
        protected AuditItem Item { get; private set; }
        protected AuditResponseItem Response { get; private set; }

        protected AuditControlBase(Context context, AuditItem item, AuditResponseItem response) : base(context)
        {
            Item = item;
            Response = response;
        }

        public abstract bool Validate();

        public virtual void SetResponse(object response)
        {
            // An argument of any other type, including null, is ignored and the current response
            // is kept.
            if (response is AuditResponseItem responseItem)
            {
                Response = responseItem;
            }
        }

        /// <summary>
        /// The cast throws if the control's Context is not an AuditItemActivity.
        /// </summary>
        protected void ValidateEvent(object sender, System.EventArgs e)
        {
            ((AuditItemActivity)Context).ValidateControls(sender, e);
        }

        // In the order AuditHelper reads the joined responses: yes/no, score, RAG, text
        public static IList<AuditControlBase> GetAllControlClasses(Context context, AuditItem item, AuditResponseItem response)
        {
            // An item with no flags set produces an empty list.
            IList<AuditControlBase> controls = new List<AuditControlBase>();

            if (item.IsYesNo)
            {
                controls.Add(new YesNoControl(context, item, response));
            }

            if (item.IsScore)
            {
                controls.Add(new ScoreControl(context, item, response));
            }

            if (item.IsRAG)
            {
                controls.Add(new RagControl(context, item, response));
            }

            // An item that is both RAG and free text gets no separate FreeTextControl.
            if (item.IsFreeText && !item.IsRAG)
            {
                controls.Add(new FreeTextControl(context, item, response));
            }

            // A photo item gets a control only while SharedLogic.SupportPhotos is also true.
            if (item.IsPhoto && SharedLogic.SupportPhotos)
            {
                controls.Add(new PhotoControl(context, item, response));
            }

            if (item.IsSignature)
            {
                controls.Add(new SignatureControl(context, item, response));
            }

            return controls;
        }
    }
}
