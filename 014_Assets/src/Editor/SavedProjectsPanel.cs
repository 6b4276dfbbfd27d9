/*
 * Builds a list of project rows from ProjectCatalog.All, one active clone of an inactive template
 * per non-null entry, and rebuilds the whole list whenever the catalog or the current project
 * changes. Each row wires its own open, duplicate, delete and rename actions to the entry's id and
 * name. Open, duplicate, delete and create first check ProjectCacheService.Busy and go through
 * ConfirmDialog. They then run the matching async ProjectCacheService call and report the outcome
 * through the editor's status message. Event subscriptions exist only between OnEnable and
 * OnDisable, so the list refreshes only while the panel is enabled.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// In-app project list.
///
/// Rows are <see cref="ProjectCatalog"/> entries. Double-clicking the name turns
/// it into an input field (ending the edit commits); each row also has
/// Duplicate and Delete buttons, and a footer button creates a new project.
/// </summary>
public class SavedProjectsPanel : MonoBehaviour
{
    /// <summary>
    /// Receives status messages. When it is not assigned in the scene, OnEnable looks it up through
    /// EditorServices, and if it stays null, Status simply shows nothing.
    /// </summary>
    [SerializeField] private RuntimeModelIo _editor;

    [Header("Assign in scene")]
    [SerializeField] private Transform _content;            // ScrollList Viewport/Content
    /// <summary>
    /// Every row is cloned from this object. Rebuild looks in each clone for a Button on the root,
    /// children named Label, Date and NameInput, and further Buttons for duplicate and delete.
    /// </summary>
    [SerializeField] private GameObject _rowTemplate;       // prefab-like child, inactive
    [SerializeField] private Button _createButton;          // New project
    [SerializeField] private GameObject _emptyLabel;        // shown when the catalog is empty

    /// <summary>
    /// Rows made by the last Rebuild, kept so the next Rebuild can destroy them before cloning a
    /// fresh set.
    /// </summary>
    private readonly List<GameObject> _rows = new List<GameObject>();

    private void OnEnable()
    {
        if (_editor == null)
            _editor = EditorServices.Get<RuntimeModelIo>();
        // Hiding the template keeps it out of the visible list, and each clone is activated on its
        // own.
        if (_rowTemplate != null)
            _rowTemplate.SetActive(false);
        if (_createButton != null)
            _createButton.onClick.AddListener(OnCreate);

        // One Rebuild handler serves both events, so a catalog edit or a switch of the current
        // project redraws every row. The Rebuild call at the end covers changes made while the
        // panel was disabled.
        ProjectCatalog.Changed += Rebuild;
        ProjectCacheService.CurrentChanged += Rebuild;
        AutosaveStore.QuotaExceeded += OnQuotaExceeded;
        Rebuild();
    }

    private void OnDisable()
    {
        // Mirrors OnEnable so that enabling the panel again does not stack duplicate handlers.
        if (_createButton != null)
            _createButton.onClick.RemoveListener(OnCreate);
        ProjectCatalog.Changed -= Rebuild;
        ProjectCacheService.CurrentChanged -= Rebuild;
        AutosaveStore.QuotaExceeded -= OnQuotaExceeded;
    }

    private void OnQuotaExceeded()
    {
        Status(ModelViewLocalization.Get("model_editor.projects.quota_exceeded",
            "Storage is full — the last asset was not cached. Delete a project to free space."));
    }

    private void Status(string message)
    {
        if (_editor != null)
            _editor.SetStatusMessage(message);
    }

    // --- New project -------------------------------------------------------

    private void OnCreate()
    {
        // Ignoring the click while a project operation runs prevents create, open, duplicate or
        // delete calls from overlapping.
        if (ProjectCacheService.Busy)
            return;
        ConfirmDialog.Show(
            ModelViewLocalization.Get("model_editor.projects.confirm_create",
                "Create a new empty project?\n\nThe current project is saved first, then closed. Undo history is cleared."),
            () => CreateAsync().Forget());
    }

    /// <summary>
    /// The default name uses the catalog size plus one, so with three projects the new one is named
    /// Project 4. A null result from CreateAsync posts no status message.
    /// </summary>
    private async UniTaskVoid CreateAsync()
    {
        var entry = await ProjectCacheService.CreateAsync(
            ModelViewLocalization.Format("model_editor.projects.new_name", "Project {0}",
                ProjectCatalog.All.Count + 1));
        if (entry != null)
            Status(ModelViewLocalization.Format("model_editor.projects.created", "Created \"{0}\".", entry.name));
    }

    // --- Rows --------------------------------------------------------------

    private static TMP_Text FindText(Transform row, string childName)
    {
        // Returns null when the child or its TMP_Text is missing, and Rebuild then skips that
        // label.
        var child = row.Find(childName);
        return child != null ? child.GetComponent<TMP_Text>() : null;
    }

    private void Rebuild()
    {
        if (_content == null || _rowTemplate == null)
            return;
        // Old rows are destroyed rather than reused. The null check skips rows that were already
        // destroyed.
        for (int i = 0; i < _rows.Count; i++)
        {
            if (_rows[i] != null)
                Destroy(_rows[i]);
        }
        _rows.Clear();

        var catalog = ProjectCatalog.All;
        // A null catalog counts as empty, so the empty label is shown before the early return.
        int count = catalog != null ? catalog.Count : 0;
        if (_emptyLabel != null)
            _emptyLabel.SetActive(count == 0);
        if (catalog == null)
            return;
        var currentId = ProjectCacheService.CurrentId;
        for (int i = 0; i < count; i++)
        {
            var entry = catalog[i];
            if (entry == null)
                continue;
            var row = Instantiate(_rowTemplate, _content, false);
            row.SetActive(true);
            // The object name takes at most the first six characters of the id, so an id abcdef123
            // gives Project_abcdef. Shorter or null ids are used whole.
            row.name = "Project_" + (entry.id != null && entry.id.Length >= 6 ? entry.id.Substring(0, 6) : entry.id);

            // The open project gets a bullet before its name and a non-interactable open button
            // with no listener.
            bool isCurrent = entry.id == currentId;
            var nameLabel = FindText(row.transform, "Label");
            if (nameLabel != null)
                nameLabel.text = isCurrent ? "● " + entry.name : entry.name;
            var dateLabel = FindText(row.transform, "Date");
            if (dateLabel != null)
                dateLabel.text = entry.Modified.ToLocalTime().ToString("yyyy-MM-dd HH:mm");

            // Inactive children are included, so buttons hidden in the template are still found.
            var buttons = row.GetComponentsInChildren<Button>(true);
            // The lambdas below capture these strings, so every handler acts on the id and name
            // this row was built with.
            string id = entry.id;
            string label = entry.name;

            // Whole row -> open. (Button component lives on the row template.)
            var openButton = row.GetComponent<Button>();
            if (openButton != null)
            {
                openButton.onClick.RemoveAllListeners();
                openButton.interactable = !isCurrent;
                if (!isCurrent)
                    openButton.onClick.AddListener(() => AskOpen(id, label));
            }
            // Duplicate button (second Button on the row).
            int buttonIndex = 0;
            // GetComponentsInChildren includes the root. When the root's open button comes first,
            // duplicate and delete sit at indices 1 and 2 instead of 0 and 1. If a row has fewer
            // buttons, the missing actions are not wired.
            if (buttons.Length > 0 && buttons[0] == openButton)
                buttonIndex = 1;
            if (buttons.Length > buttonIndex)
            {
                var duplicate = buttons[buttonIndex];
                duplicate.onClick.RemoveAllListeners();
                duplicate.interactable = true;
                duplicate.onClick.AddListener(() => AskDuplicate(id, label));
            }
            if (buttons.Length > buttonIndex + 1)
            {
                var delete = buttons[buttonIndex + 1];
                delete.onClick.RemoveAllListeners();
                delete.interactable = true;
                delete.onClick.AddListener(() => AskDelete(id, label));
            }
            // Double-click the name -> input field.
            var input = row.transform.Find("NameInput")?.GetComponent<TMP_InputField>();
            if (input != null && nameLabel != null)
            {
                // The double-click relay is added when the clone has none, and its callback is
                // replaced on every Rebuild.
                var relay = row.GetComponent<RowDoubleClick>();
                if (relay == null)
                    relay = row.AddComponent<RowDoubleClick>();
                var capturedLabel = nameLabel;
                relay.DoubleClicked = () =>
                {
                    input.gameObject.SetActive(true);
                    capturedLabel.gameObject.SetActive(false);
                    input.text = label;
                    // Earlier end-edit listeners are dropped, so each double-click installs
                    // exactly one commit handler.
                    input.onEndEdit.RemoveAllListeners();
                    input.onEndEdit.AddListener(v =>
                    {
                        input.onEndEdit.RemoveAllListeners(); // act once
                        input.gameObject.SetActive(false);
                        capturedLabel.gameObject.SetActive(true);
                        // The trimmed text goes to Rename only when it is non-empty and differs
                        // from the captured name. Clearing the field or leaving it unchanged just
                        // brings the label back.
                        v = v?.Trim();
                        if (!string.IsNullOrEmpty(v) && v != label)
                            ProjectCacheService.Rename(id, v);
                    });
                    // Selecting and activating the field puts the caret in it at once, so typing
                    // can start without another click.
                    input.Select();
                    input.ActivateInputField();
                };
            }
            _rows.Add(row);
        }
    }

    private void AskOpen(string id, string name)
    {
        if (ProjectCacheService.Busy)
            return;
        ConfirmDialog.Show(
            ModelViewLocalization.Format("model_editor.projects.confirm_open",
                "Open \"{0}\"?\n\nThe current project is saved first. The scene is replaced and undo history is cleared.", name),
            () => OpenAsync(id, name).Forget());
    }

    private async UniTaskVoid OpenAsync(string id, string name)
    {
        // A false result from OpenAsync leaves the status message unchanged.
        if (await ProjectCacheService.OpenAsync(id))
            Status(ModelViewLocalization.Format("model_editor.projects.opened", "Opened \"{0}\".", name));
    }

    private void AskDuplicate(string id, string name)
    {
        if (ProjectCacheService.Busy)
            return;
        ConfirmDialog.Show(
            ModelViewLocalization.Format("model_editor.projects.confirm_duplicate",
                "Duplicate \"{0}\"?\n\nThis copies all of its cached assets, so it uses roughly twice the storage.", name),
            () => DuplicateAsync(id, name).Forget());
    }

    private async UniTaskVoid DuplicateAsync(string id, string name)
    {
        // The copy's name is the source name plus a localized suffix, so with the default suffix
        // Scene becomes Scene copy. A null result is reported as a storage failure.
        var copy = await ProjectCacheService.DuplicateAsync(id,
            name + ModelViewLocalization.Get("model_editor.projects.copy_suffix", " copy"));
        if (copy != null)
            Status(ModelViewLocalization.Format("model_editor.projects.duplicated", "Duplicated as \"{0}\".", copy.name));
        else
            Status(ModelViewLocalization.Get("model_editor.projects.duplicate_failed", "Duplicate failed — not enough storage."));
    }

    private void AskDelete(string id, string name)
    {
        if (ProjectCacheService.Busy)
            return;
        // Deleting the open project shows a message saying another project will be opened
        // afterwards. Both messages pass destructive: true to the dialog.
        ConfirmDialog.Show(
            id == ProjectCacheService.CurrentId
                ? ModelViewLocalization.Format("model_editor.projects.confirm_delete_current",
                      "Delete \"{0}\"?\n\nThis project is currently open. Its scene and all of its cached assets are permanently removed and another project is opened. This cannot be undone.", name)
                : ModelViewLocalization.Format("model_editor.projects.confirm_delete",
                      "Delete \"{0}\"?\n\nIts scene and all of its cached assets are permanently removed. This cannot be undone.", name),
            () => DeleteAsync(id, name).Forget(), destructive: true);
    }

    private async UniTaskVoid DeleteAsync(string id, string name)
    {
        if (await ProjectCacheService.DeleteAsync(id))
            Status(ModelViewLocalization.Format("model_editor.projects.deleted", "Deleted \"{0}\".", name));
    }
}
