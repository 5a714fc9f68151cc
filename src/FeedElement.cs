/*
 * Holds one feed entry's publisher name, title and textures, and writes them into a feed template
 * that has already been cloned into this element. Initialize finds the "feedItem" child and its
 * labels by name, so it has to run after the template's children exist.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

[Serializable]
public class FeedData
{
    public string Name;

    public string Title;

    public Texture2D AvatarImage;
    
    public Texture2D ThumbnailImage;

    public FeedData(string name, string title, Texture2D avatarImage, Texture2D thumbnailImage)
    {
        Name = name;
        Title = title;
        AvatarImage = avatarImage;
        ThumbnailImage = thumbnailImage;
    }
}

public class FeedElement : VisualElement
{
    public new class UxmlFactory : UxmlFactory<FeedElement, UxmlTraits> {}

    public new class UxmlTraits : VisualElement.UxmlTraits {}

    private VisualElement canvasGroup;
    
    public FeedData FeedData { get; private set; }

    public void Initialize (FeedData feedData)
    {
        this.FeedData = feedData;

        // Q returns null if no child is named "feedItem", and the next line would then throw.
        canvasGroup = this.Q<VisualElement>("feedItem");
        canvasGroup.style.width = 100f;
        canvasGroup.style.height = 100f;
        
        canvasGroup.Q<Label>("text-user-name").text = this.FeedData.Name;
        canvasGroup.Q<Label>("text-title").text = this.FeedData.Title;

        // When the avatar is null, the template's default background stays.
        if (this.FeedData.AvatarImage != null)
        {
            canvasGroup.Q<VisualElement>("image-user-avatar").style.backgroundImage =
                new StyleBackground(this.FeedData.AvatarImage);
        }
    }
}
