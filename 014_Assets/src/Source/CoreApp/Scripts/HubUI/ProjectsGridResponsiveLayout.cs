/*
 * In LateUpdate, recomputes how many tile columns fit to the right of the reserved left area
 * whenever the grid parent's width or the viewport's height changes, and after each OnEnable. It
 * then sizes the grid container to exactly that many columns. The count is also set on the
 * GridLayoutGroup as a fixed column constraint. The filter bar uses one row when the tile area
 * reaches _singleRowMinWidth and two rows otherwise, and the viewport's top is moved down by the
 * bar's height. LayoutChanged fires after each pass, so listeners can read Columns or
 * RecommendedPageSize.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// Ширина правой плитки (контейнера сетки проектов) подбирается под ширину
// родителя и фиксирует число колонок. Слева резервируется место под панель
// выбранного проекта (_leftReserved) плюс минимальный зазор (_minGap).
// Размер тайла (cellSize) берётся у GridLayoutGroup на сцене и не меняется.
public class ProjectsGridResponsiveLayout : MonoBehaviour
{
    [Header("Grid")]
    [Tooltip("The right-anchored container of the scroll view; its width is set from the column count.")]
    [SerializeField] private RectTransform _gridRect;
    [SerializeField] private GridLayoutGroup _cellGrid;
    [SerializeField] private RectTransform _viewport;

    [Header("Filter bar")]
    [SerializeField] private RectTransform _filterBar;
    [SerializeField] private RectTransform _firstRow;
    [SerializeField] private RectTransform _secondRow;
    [Tooltip("The search box: lives in the first row when the bar is wide enough, in the second row otherwise.")]
    [SerializeField] private RectTransform _searchGroup;

    [Header("Space")]
    [Tooltip("Left edge of the screen to the right edge of the selected-project panel, in canvas units.")]
    [SerializeField, Min(0f)] private float _leftReserved = 530f;
    [Tooltip("Smallest distance between that panel and the first tile.")]
    [SerializeField, Min(0f)] private float _minGap = 100f;
    [SerializeField, Min(0f)] private float _rightMargin = 50f;
    [SerializeField, Min(1)] private int _minColumns = 3;
    [Tooltip("Tile-area width from which the whole bar fits one row.")]
    [SerializeField, Min(0f)] private float _singleRowMinWidth = 1100f;

    private int _columns;
    private float _lastParentWidth = -1f;
    private float _lastViewportHeight = -1f;
    /// <summary>
    /// Forces a pass on the first LateUpdate and after each re-enable, even when the sizes match
    /// the last ones.
    /// </summary>
    private bool _dirty = true;
    private bool _wide;

    // Вызывается после каждого пересчёта раскладки.
    public event Action LayoutChanged;

    public int Columns => _columns;

    private void OnEnable()
    {
        _dirty = true;
    }

    private void LateUpdate()
    {
        var parent = _gridRect != null ? _gridRect.parent as RectTransform : null;
        if (parent == null || _cellGrid == null)
            return;

        float parentWidth = parent.rect.width;
        float viewportHeight = _viewport != null ? _viewport.rect.height : 0f;

        // Пересчитываем при смене ширины родителя или высоты вьюпорта.
        if (!_dirty && Mathf.Approximately(parentWidth, _lastParentWidth)
            && Mathf.Approximately(viewportHeight, _lastViewportHeight))
            return;
        _dirty = false;
        _lastParentWidth = parentWidth;

        Apply(parentWidth);
        // The height is read after Apply because ApplyFilterBarMode moves the viewport's top edge.
        // Storing the earlier value would start another pass on the next frame.
        _lastViewportHeight = _viewport != null ? _viewport.rect.height : 0f;
    }

    private void Apply(float parentWidth)
    {
        float cell = _cellGrid.cellSize.x;
        float spacing = _cellGrid.spacing.x;

        // Доступная зона начинается правее панели выбранного проекта и зазора.
        float available = parentWidth - _rightMargin - _leftReserved - _minGap;

        // Adding one spacing accounts for the last column having no gap after it. Example: parent
        // 1920 minus 50, 530 and 100 leaves 1240; with cell 200 and spacing 20, 1260 / 220 = 5.7,
        // floored to 5. _minColumns applies even when fewer columns would fit.
        int columns = Mathf.Max(_minColumns,
            Mathf.FloorToInt((available + spacing) / (cell + spacing)));

        float content = columns * cell + (columns - 1) * spacing;

        Vector2 size = _gridRect.sizeDelta;
        // Continuing the example: 5 × 200 + 4 × 20 = 1080, plus the grid's left and right padding.
        size.x = content + _cellGrid.padding.left + _cellGrid.padding.right;
        _gridRect.sizeDelta = size;

        _cellGrid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        _cellGrid.constraintCount = columns;

        // Немедленно пересобираем раскладку родителя сетки.
        var parentRect = _cellGrid.transform.parent as RectTransform;
        if (parentRect != null)
            LayoutRebuilder.ForceRebuildLayoutImmediate(parentRect);

        _columns = columns;
        // In the example, 1080 is below 1100, so the bar is narrow and the search box goes to the
        // second row.
        ApplyFilterBarMode(content >= _singleRowMinWidth);
        LayoutChanged?.Invoke();
    }

    // Широкий бар — поиск в первом ряду, узкий — во втором.
    private void ApplyFilterBarMode(bool wide)
    {
        if (_filterBar == null)
            return;

        // Moves the search box only when the mode changes or the box has no parent. _wide starts
        // false, so a first narrow pass leaves a parented box where the scene placed it.
        if (_searchGroup != null && _firstRow != null && _secondRow != null
            && (wide != _wide || _searchGroup.parent == null))
        {
            _wide = wide;
            _searchGroup.SetParent(wide ? _firstRow : _secondRow, false);
            _searchGroup.SetAsLastSibling();
            _secondRow.gameObject.SetActive(!wide);
        }

        // Rebuilt now so that the bar's rect height read below is current.
        LayoutRebuilder.ForceRebuildLayoutImmediate(_filterBar);

        // Верх вьюпорта сдвигается вниз на высоту бара.
        if (_viewport != null)
        {
            var offsets = _viewport.offsetMax;
            // Setting offsetMax.y to minus the bar's height puts the viewport's top edge just
            // below the bar.
            offsets.y = -_filterBar.rect.height;
            _viewport.offsetMax = offsets;
        }
    }

    // Размер страницы: не меньше minimum и не меньше рядов, закрывающих вьюпорт (минимум два).
    public int RecommendedPageSize(int minimum)
    {
        // Returns the minimum until the first Apply has set a column count.
        if (_columns <= 0 || _cellGrid == null || _viewport == null)
            return minimum;

        float rowStride = _cellGrid.cellSize.y + _cellGrid.spacing.y;
        // Max(1f) avoids dividing by zero. Example: viewport 900 and row stride 220 give 4.09,
        // rounded up to 5 rows; 5 columns × 5 rows = 25, which beats a minimum of 20.
        int rows = Mathf.Max(2, Mathf.CeilToInt(_viewport.rect.height / Mathf.Max(1f, rowStride)));
        return Mathf.Max(minimum, _columns * rows);
    }
}
