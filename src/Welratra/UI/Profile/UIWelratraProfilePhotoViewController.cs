/*
 * Lets the user set a profile picture from the camera or the gallery through the shared profile
 * model, and pops itself off the navigation stack once the model reports a picture through
 * onPictureTaken. The subscription is made in Start and removed in OnDestroy, pairing the two over
 * the object's lifetime. A profile picture camera object exists only while the view is visible.
 */
using UnityEngine;
using Framework.EventSystems;
using Framework.UI;

namespace Welratra.UI.Profile
{
    public class UIWelratraProfilePhotoViewController : UIViewController, IActionWithIDEventHandler
    {
        const string CAMERA = "CAMERA";
        const string GALLERY = "GALLERY";
        const string BACK = "BACK";

        [SerializeField]
        GameObject m_ProfilePictureCameraPrefab;
        GameObject _profilePictureCamera;

        private void Start()
        {
            SimpleSingleton<EditProfileModel>.Instance.onPictureTaken += OnPictureTaken;
        }

        private void OnDestroy()
        {
            SimpleSingleton<EditProfileModel>.Instance.onPictureTaken -= OnPictureTaken;
        }

        /// <summary>
        /// The texture is not used here; the event only signals that picking finished, so the
        /// screen closes.
        /// </summary>
        void OnPictureTaken(Texture2D texture)
        {
            (this.ParentViewController as Framework.UI.UINavigationController).Pop();
        }

        void OnCamera()
        {
            SimpleSingleton<EditProfileModel>.Instance.TakePictureFromCamera();    
        }

        void OnGallery()
        {
            SimpleSingleton<EditProfileModel>.Instance.TakePictureFromGallery();
        }

        void OnBack()
        {
            (this.ParentViewController as Framework.UI.UINavigationController).Pop();
        }

        public override void OnViewDidAppear()
        {
            // Created on each appearance and destroyed on disappearance, the same pairing the edit
            // profile screen uses.
            _profilePictureCamera = Instantiate(m_ProfilePictureCameraPrefab);
        }

        public override void OnViewDidDisappear()
        {
            if (_profilePictureCamera != null) Destroy(_profilePictureCamera);
        }

        public void OnActionWithID(string id, WDBaseEventData data)
        {
            switch (id)
            {
                case CAMERA:
                    OnCamera();
                    break;

                case GALLERY:
                    OnGallery();
                    break;

                case BACK:
                    OnBack();
                    break;

                default:
                    break;
            }
        }
    }
}
