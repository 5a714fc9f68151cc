/*
 * Holds the profile-editing state for one user and passes changes on to LoginManager, raising
 * Action callbacks that views subscribe to. Setting name, description, email, birthday or gender
 * stores the value and, in most cases, also updates LoginManager and raises the matching callback.
 * Password checks and password changes read the oldPassword and newPassword fields at the moment
 * they are called. Facebook linking copies its data from FacebookManager. A profile picture
 * arrives as a file path from the camera or the gallery, is decoded and transformed by
 * ProfilePictureHelper, raised through onPictureTaken and uploaded, and the returned URLs are then
 * saved through LoginManager.
 */
using System;
using System.Collections.Generic;
using Welratra.UI.Common;
using WelratraErrors = Welratra.Errors;
using UnityEngine;
using UnityEngine.Android;

public class EditProfileModel : SimpleSingleton<EditProfileModel>
{
    public Action<WelratraErrors.Error> onResponseReceived;
    public Action<string> onEmailSet;
    public Action<bool, WelratraErrors.Error> onPasswordVerified;
    public Action<WelratraErrors.Error> onPasswordChanged;
    public Action<DateTime> onDatePicked;
    public Action<string> onNameChanged;
    public Action<string> onDescriptionChanged;
    public Action<WelratraErrors.Error> onLogout;
    public Action<Texture2D> onPictureTaken;
    
    public Action<string> OnLikedVideoClicked;
    public Action<User, string> OnChannelVideoClicked;
    public Action<Clip> OnLikedVideoRemoved;
    // RECOMMENDED USERS
    public Action<int> OnRecommendedUserClicked;
    public Action<int, bool> OnRecommendedUserFollowToggled;

    public Action<int, bool> OnUserBlocked;
    
    public User TargetUser;
    public int TargetUserId;
    public Stack<User> TargetUsers;
    // FOLLOWERS
    public Action<int> OnFollowedUserClicked;
    public Action<int> OnFollowedSubUserClicked;

    public Action OnViewAppear;


    private string _name, _description, _email;

    private Gender _gender;
    private string _customGender;
    private DateTime _birthday;

    /// <summary>
    /// Set these before calling VerfiyPassword or ChangePasssword, because both methods read the
    /// fields when they run rather than taking arguments.
    /// </summary>
    public string oldPassword;
    public string newPassword;

    public bool IsLikedButtonPressed = false;

    /// <summary>
    /// Listeners hear the new name before LoginManager is updated. There is no equality check, so
    /// assigning the same name still calls both. UpdateFacebookCredentials also goes through this
    /// setter.
    /// </summary>
    public string name
    {
        get { return _name; }
        set
        {
            _name = value;
            onNameChanged?.Invoke(value);
            LoginManager.Instance.UpdateName(value);
        }
    }

    public string description
    {
        get { return _description; }
        set
        {
            _description = value;
            onDescriptionChanged?.Invoke(value);
            LoginManager.Instance.UpdateDescription(value);
        }
    }

    /// <summary>
    /// Email id of the user.
    /// </summary>
    public string email
    {
        get { return _email; }
        set
        {
            _email = value;
            SendVerificationEmail();
            onEmailSet?.Invoke(value);
        }
    }

    /// <summary>
    /// This property is write-only, and assigning the current value does nothing. Male or female
    /// clears the custom text and is saved at once. Any other value is only stored, and it reaches
    /// LoginManager when customGender is next changed.
    /// </summary>
    public Gender gender
    {
        set
        {
            if (_gender != value)
            {
                _gender = value;
                if (value == Gender.male || value == Gender.female)
                {
                    _customGender = "";
                    LoginManager.Instance.SetUserGender(value, _customGender);
                }
                //NOT CHECKING for .custom because it can be 'anything' and not enum bound so can't change the UI upon selection
            }
        }
    }

    /// <summary>
    /// If user selected custom gender then we will store that text for gender here.
    /// </summary>
    public string customGender
    {
        set
        {
            if (_customGender != value)
            {
                _customGender = value;
                LoginManager.Instance.SetUserGender(_gender, value);
            }
        }
    }

    /// <summary>
    /// LoginManager and onDatePicked receive the value before the field is written, so a listener
    /// that reads birthday inside onDatePicked still sees the old date.
    /// </summary>
    public DateTime birthday
    {
        get => _birthday;
        set
        {
            LoginManager.Instance.SetUserBirthday(value);
            onDatePicked?.Invoke(value);
            _birthday = value;
        }
    }

    /// <summary>
    /// The error from LoginManager, which may be null, is passed unchanged to onLogout.
    /// </summary>
    public void LogOut()
    {
        LoginManager.Instance.Logout(error => { onLogout?.Invoke(error); });
    }

    public void SendVerificationEmail()
    {
        // Sends to the stored _email and passes null where a callback would go, so nothing reports
        // whether sending worked.
        LoginManager.Instance.SendVerificationEmail(_email, null);
    }

    public void VerfiyPassword()
    {
        // Both the verification result and the error are forwarded as they are through
        // onPasswordVerified.
        LoginManager.Instance.VerifyCurrentPassword(oldPassword, ((response, error) =>
        {
            onPasswordVerified?.Invoke(response, error);
        }));
    }

    public void ChangePasssword()
    {
        LoginManager.Instance.ChangePassword(oldPassword, newPassword, (error) => { onPasswordChanged?.Invoke(error); });
    }

    /// <summary>
    /// The name setter runs first, so onNameChanged and LoginManager.UpdateName fire before the
    /// Facebook connect call. The user dictionary carries the profile fields along with the token,
    /// while authData nests the token, the user id and the app id under the facebook key.
    /// </summary>
    public void UpdateFacebookCredentials()
    {
        name = FacebookManager.Instance.name;

        var user = new Dictionary<string, object>
        {
            {"facebookAppId", FacebookManager.Instance.facebookAppID},
            {"facebookToken", FacebookManager.Instance.accessTokenString},
            {"facebookUserId", FacebookManager.Instance.facebookUserID},
            {"name", FacebookManager.Instance.name},
            {"email", FacebookManager.Instance.emailID}
        };

        var credential = new Dictionary<string, object>
        {
            {"facebookToken", FacebookManager.Instance.accessTokenString},
            {"facebookUserId", FacebookManager.Instance.facebookUserID},
            {"facebookAppId", FacebookManager.Instance.facebookAppID},
        };
        var authData = new Dictionary<string, object>
        {
            {"facebook", credential}
        };
        LoginManager.Instance.ConnectToFacebook(FacebookManager.Instance.facebookAppID, user, authData);
    }


    #region Profile Picture Crop Methods

    public void TakePictureFromCamera()
    {
        // The permission request does not wait for the user's answer, and the camera opens in the
        // same call. The captured path is passed on with isCamera set to true.
        if(!Permission.HasUserAuthorizedPermission(Permission.ExternalStorageRead))
        {
            Permission.RequestUserPermission(Permission.ExternalStorageRead);
        }
        NativeCamera.TakePicture(pictureLocation =>
            {
                TransformAndUploadPicture(pictureLocation, true);
            }, -1);
    }
    
    public void TakePictureFromGallery()
    {
        // The gallery picker is limited to image MIME types, and the chosen path is processed with
        // isCamera left false.
        if(!Permission.HasUserAuthorizedPermission(Permission.ExternalStorageRead))
        {
            Permission.RequestUserPermission(Permission.ExternalStorageRead);
        }
        NativeGallery.GetImageFromGallery(pictureLocation =>
            {
                TransformAndUploadPicture(pictureLocation);
            }, "", "image/*");

    }
    
    private void TransformAndUploadPicture(string filePath, bool isCamera = false)
    {
        
        // A path that does not exist, including a null path, reports null to onPictureTaken and
        // stops here.
        if(!System.IO.File.Exists(filePath))
        {
            onPictureTaken?.Invoke(null);
            return;
        }
        
        byte[] byteArray = System.IO.File.ReadAllBytes(filePath);
        // The 2x2 size is only a starting size, because LoadImage resizes the texture to the
        // decoded image. If decoding fails, no callback fires at all.
        Texture2D pickedImage = new Texture2D(2,2);
        
        // Pick the image
        if(pickedImage.LoadImage(byteArray))
        {
            
            // Get image properties
            NativeCamera.ImageProperties image = NativeCamera.GetImageProperties(filePath);
        
            // Transform image
            Texture2D transformedImage = ProfilePictureHelper.Instance.SetTextureScaleAndRotation(pickedImage, image.orientation, isCamera);
            // Listeners receive the transformed texture even when it is null, but only a non-null
            // texture is uploaded. The decoded source texture is destroyed after the callback has
            // run.
            if(transformedImage != null)
            {
                UploadProfilePicture(transformedImage);
            }
            onPictureTaken?.Invoke(transformedImage);

            UnityEngine.Object.Destroy(pickedImage);
        }
    }
    
    private void UploadProfilePicture(Texture2D texture)
    {
        // The image is encoded as JPEG and uploaded. On success, both the full URL and the
        // compressed URL are saved. Errors are dropped without any callback.
        var byteArray = texture.EncodeToJPG();
        UploadWebRequest upload = new UploadWebRequest();
        upload.SendRequest(byteArray, "image/jpeg", (uploadURL, error) =>
        {
            if (error == null && uploadURL != null)
            {
                LoginManager.Instance.UpdateProfileImage(uploadURL.url, uploadURL.compressedUrl);
            }
        });
    }
    
    #endregion
    
}
