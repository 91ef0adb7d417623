/*
 * Drives one visitor button. It shows the visitor customer's head texture, or the invisible sprite
 * when the visitor has no uid, and redraws whenever the visitor's callback context reports
 * changes. A click opens a dialog view for the visitor. Bulk visitors are refused at once with a
 * server command and no dialog.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
    public class VisitorControl : ObjectControl
    {
        public Button visitorButton;
        public Image visitorImage;

        /// <summary>
        /// One command per card; its isInCall flag keeps a click from sending again while a request
        /// is still pending.
        /// </summary>
        private ServerCommand _command;

        public Visitor visitor
        {
            get { return data as Visitor; }
        }

        protected override void Start()
        {
            base.Start();

            _command = new ServerCommand();

			visitorButton.onClick.AddListener(TriggerVisitor);

            // The data must be set before Start, because this line reads the visitor; OnDestroy
            // removes the same handler.
            visitor.callbackContext.onChanges += OnVisitorChange;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

			visitorButton.onClick.RemoveListener(TriggerVisitor);

            visitor.callbackContext.onChanges -= OnVisitorChange;
        }

        private void OnVisitorChange(object sender, CallbackArgs e)
        {
            UpdateUI();
        }

        protected override void OnUpdateUI()
        {
            if (visitor != null)
            {
                // A null uid marks an empty visitor place, which is drawn with the invisible
                // texture.
                if (visitor.Uid.value != null)
                {
                    visitorImage.sprite = Game.instance.assets.GetTexture(visitor.Customer.headTextureName);
                }

                else
                {
                    visitorImage.sprite = Game.instance.assets.GetTexture("invisible");
                }
            }
        }

        void TriggerVisitor()
        {
            if (visitor.Uid.value != null && !_command.isInCall)
            {
                // Bulk visitors skip the dialog: the refuse dialog choice is sent for this
                // visitor's index and the method returns.
                if(visitor.Type== "bulk")
                {
                    _command.Send(new object[] { "command", "VisitorDialog", "visitor", visitor.Index, "dialogs", "refuse" });
                    return;
                }
                ViewDialog view = Game.instance.views.ViewCreate<ViewDialog>();
                view.visitor = visitor;
                view.ViewShow();
            }
        }
    }
}
