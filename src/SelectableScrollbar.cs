using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A scrollbar a gamepad or keyboard can use: once selected, Submit starts editing (move input
/// then scrolls it) and Cancel ends editing. While editing, the cancel input belongs to the
/// scrollbar, so panels check IsEditing before closing on cancel.
/// </summary>
public class SelectableScrollbar : Scrollbar, ISubmitHandler, ICancelHandler
{
    private bool _isEditing;

    public bool IsEditing => _isEditing;

    public void OnSubmit(BaseEventData eventData)
    {
        _isEditing = true;
    }

    /// <summary>
    /// Editing ends a frame later, so the panel that reads the same cancel press still sees it
    /// editing and stays open.
    /// </summary>
    public void OnCancel(BaseEventData eventData)
    {
        if (_isEditing)
            StartCoroutine(StopEditingNextFrame());
    }

    private IEnumerator StopEditingNextFrame()
    {
        yield return null;
        _isEditing = false;
    }

    private void Update()
    {
        if (_isEditing && EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject)
            _isEditing = false;
    }
}
