namespace Plugin.Enums
{
    /// <summary> Что делает редактор гостя: регистрирует гостя или выдаёт ему новую карту. </summary>
    public enum PrimaryUserEditorMode
    {
        /// <summary>
        /// ViewService passes this to PrimaryUserEditorViewModel as its editorMode argument.
        /// </summary>
        Registration,
        NewCard
    }
}
