using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace valviRel.UI.Shared
{
    /// <summary>
    /// A list of text boxes, one entry each (search terms, for example). Enter adds an empty box
    /// after the current one, Back in an empty box removes it (the last box always stays), and Up
    /// and Down move the focus. Every change of text or of the boxes calls onUpdateText.
    /// </summary>
    public class TextBoxList
    {
        private readonly bool _acceptsNewline;
        private readonly Thickness _outerMargin;
        private readonly Thickness _borderMargin;
        private readonly bool _bulletVisible;
        private readonly Action _onUpdateText;
        private readonly ObservableCollection<TextBoxWithCommandViewModel> _items = new ObservableCollection<TextBoxWithCommandViewModel>();

        public TextBoxList(bool acceptsNewline, Thickness outerMargin, Thickness borderMargin, bool bulletVisible, Action onUpdateText)
        {
            _acceptsNewline = acceptsNewline;
            _outerMargin = outerMargin;
            _borderMargin = borderMargin;
            _bulletVisible = bulletVisible;
            _onUpdateText = onUpdateText;
        }

        public IEnumerable<TextBoxWithCommandViewModel> Items => _items;

        /// <summary>
        /// The non-blank entries, in order.
        /// </summary>
        public ImmutableArray<string> AllText => _items.Select(x => x.Text).Where(x => !string.IsNullOrWhiteSpace(x)).ToImmutableArray();

        public TextBoxWithCommandViewModel Create(string text, string watermark) =>
            new TextBoxWithCommandViewModel(text, watermark, _acceptsNewline, _outerMargin, _borderMargin, _bulletVisible,
                _ => _onUpdateText(), _OnEnter, x => _MoveFocus(x, -1), x => _MoveFocus(x, 1), _OnBack);

        public void SetState(IEnumerable<TextBoxWithCommandViewModel> items)
        {
            _items.Clear();
            foreach (var item in items)
            {
                _items.Add(item);
            }
        }

        private void _OnEnter(TextBoxWithCommandViewModel current)
        {
            var added = Create("", current.Watermark);
            _items.Insert(_items.IndexOf(current) + 1, added);
            added.FocusManager.IsFocused = true;
            _onUpdateText();
        }

        private void _OnBack(TextBoxWithCommandViewModel current)
        {
            if (!string.IsNullOrEmpty(current.Text) || _items.Count <= 1)
            {
                return;
            }

            var index = _items.IndexOf(current);
            _items.RemoveAt(index);
            _items[Math.Max(index - 1, 0)].FocusManager.IsFocused = true;
            _onUpdateText();
        }

        private void _MoveFocus(TextBoxWithCommandViewModel current, int step)
        {
            var index = _items.IndexOf(current) + step;
            if (index >= 0 && index < _items.Count)
            {
                _items[index].FocusManager.IsFocused = true;
            }
        }
    }
}
