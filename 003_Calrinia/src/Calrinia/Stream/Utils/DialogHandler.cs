using MixedReality.Toolkit.UX;
using Calrinia.Stream.Utils;
using UnityEngine;

namespace Calrinia.Stream.Utils
{
   #region Class fields & properties

   /// <summary>
   /// Handle the creation of <see cref="IDialog"/> from the <see cref="DialogPool"/> 
   /// </summary>
   public class DialogHandler : Singleton<DialogHandler>
   {
        /// <summary>
        /// <see cref="DialogPool"/> from which we retreive a <see cref="IDialog"/>
        /// </summary>
        [SerializeField]
        private DialogPool _pool = default;

        /// <summary>
        /// Currently active <see cref="IDialog"/>
        /// </summary>
        private IDialog _activeDialog = default;

        /// <summary>
        /// The currently active dialog
        /// </summary>
        public IDialog ActiveDialog 
        { 
            // Only this class assigns the dialog: Get sets it, and Dialog_Dismissed clears the
            // backing field directly.
            get 
            { 
                return _activeDialog; 
            }
            private set
            {
                _activeDialog = value;
            }
        }

        /// <summary>
        /// The invisible layer attached to the camera
        /// </summary>
        [SerializeField]
        private GameObject _invisibleLayer = default;

        #endregion

        #region Class life-cycle

        private void Awake()
        {
            // Keep the invisible layer off until Get opens a dialog; Dialog_Dismissed turns it off
            // again.
            _invisibleLayer.SetActive(false);
        }

        #endregion

        /// <summary>
        /// Get a <see cref="IDialog"/> from the <see cref="_pool"/> with the DismissExisting policy
        /// </summary>
        /// <returns><see cref="IDialog"/> retreived from <see cref="_pool"/></returns>
        public IDialog Get()
        {
            // The pool dismisses an open dialog, whose handler hides the layer, so it is shown after.
            ActiveDialog = _pool.Get(DialogPool.Policy.DismissExisting);
            _invisibleLayer.SetActive(true);
            // Whoever dismisses the dialog, this handler hides the layer and clears the active
            // dialog.
            ActiveDialog.OnDismissed += Dialog_Dismissed;
            return ActiveDialog;
        }

        /// <summary>
        /// Disable the invisible layer when the dialog is dismissed
        /// </summary>
        private void Dialog_Dismissed(DialogDismissedEventArgs args)
        {
            _invisibleLayer.SetActive(false);

            //set the current dialog to null for further request if the case arise 
            _activeDialog = null;
        }

        /// <summary>
        /// Force dismissal of the <see cref="ActiveDialog"/>
        /// </summary>
        public void ForceDismiss()
        {
            // Nothing to do when no dialog is open, including after Dialog_Dismissed has already
            // cleared the field.
            if (_activeDialog == null)
            {
                return;
            }

            // The layer and field are not reset here; that is left to Dialog_Dismissed, reached
            // through OnDismissed.
            _activeDialog.Dismiss();
        }
    } 
}
