/*
 * Holds a story's title and image, and writes them into a story template that has already been
 * cloned into this element. Initialize finds the "story" child by name and then looks for the
 * label and image inside it.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

[Serializable]
public class StoryData
{
    public string Title;

    public Texture2D StoryImage;

    public StoryData(string title, Texture2D storyImage)
    {
        Title = title;
        StoryImage = storyImage;
    }
}

public class StoryElement : VisualElement
{
    public new class UxmlFactory : UxmlFactory<StoryElement, UxmlTraits> {}

    public new class UxmlTraits : VisualElement.UxmlTraits {}

    private VisualElement canvasGroup;
    
    public StoryData StoryData { get; private set; }

    public void Initialize (StoryData storyData)
    {
        this.StoryData = storyData;

        // If no child is named "story", Q returns null and the next line throws.
        canvasGroup = this.Q<VisualElement>("story");
        canvasGroup.style.width = 100f;
        canvasGroup.style.height = 100f;
        
        canvasGroup.Q<Label>("text-label").text = this.StoryData.Title;

        // When the image is null, the template's default background stays.
        if (this.StoryData.StoryImage != null)
        {
            canvasGroup.Q<VisualElement>("image-user-avatar").style.backgroundImage =
                new StyleBackground(this.StoryData.StoryImage);
        }
    }
}
