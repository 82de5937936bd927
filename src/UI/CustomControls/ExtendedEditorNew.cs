namespace Lightning.MAUI.UI.CustomControls;

/// <summary>
/// The multi-line editor of EditorView; the text grows the editor.
/// </summary>
public class ExtendedEditorNew : Editor
{
    public ExtendedEditorNew()
    {
        AutoSize = EditorAutoSizeOption.TextChanges;
    }
}
