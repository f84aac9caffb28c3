/*
 * Hosts an editable RichTextBox in which users type text and insert tags from a popup list by
 * typing "@" followed by a search term. The document is rebuilt from the view model's sections on
 * load, on data-context change and on the model's redraw event, and user edits are read back from
 * the document into sections that are pushed to the model. Programmatic rebuilds bump a counter so
 * the text-changed handler ignores them. Copy, cut, paste, undo and redo are handled here rather
 * than by the control. Undo keeps snapshots of sections plus caret offset on two stacks, based on
 * the state last loaded from the model.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using valviRel.Shared.Classes;
using valviRel.UI;
using JetBrains.Annotations;
using Markdig.Wpf;
using Serilog;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;

namespace valviRel.UI.Shared
{
    public partial class TaggingView
    {
        /// <summary>
        /// Character that starts a tag search and that prefixes tag names in editable tag blocks
        /// and in copied text.
        /// </summary>
        private static readonly char _searchChar = '@';
        /// <summary>
        /// Foreground for tag blocks while the view model is not read-only; read-only tags use the
        /// grey brush below and are also drawn bold.
        /// </summary>
        private static readonly System.Windows.Media.SolidColorBrush _tagBrush = BrushesHelper.Green.Intensity130;
        private static readonly System.Windows.Media.SolidColorBrush _tagBrushNonEdit = BrushesHelper.GreyScale.Metal;

        /// <summary>
        /// This is used to track programmatic updates to the RichTextBox so we can discount those events in the Changed event subscription
        /// </summary>
        private int _internalRtbChangeCount = 0;

        /// <summary>
        /// Each entry is a full snapshot; the head of the undo stack is the current user state, not
        /// the state before it.
        /// </summary>
        private readonly Stack<DocumentState> _documentUndoStack = new Stack<DocumentState>();
        private readonly Stack<DocumentState> _documentRedoStack = new Stack<DocumentState>();
        /// <summary>
        /// Baseline that undo falls back to once every user snapshot has been popped; set only when
        /// an enabled model's sections are loaded.
        /// </summary>
        private DocumentState _loadedDocumentState = DocumentState.Empty;

        /// <summary>
        /// One shared instance for all views, used to open hyperlinks clicked in read-only text and
        /// in rendered Markdown.
        /// </summary>
        private static readonly IUriOpenerService _uriOpenerService = new UriOpenerService(
            new SystemCalls(),
            new ApiConstants(),
            new DefaultBrowserHelper()
        );

        /// <summary>
        /// All subscriptions go through the cache so they can be removed together; the outer extra
        /// braces only form a nested block.
        /// </summary>
        public TaggingView()
        {
            {
                InitializeComponent();
                var cache = new TrackedObservables();

                // Work that needs the view model runs after Loaded, so the document and popup
                // wiring happen only once a TaggingViewModel is the DataContext.
                cache.RegisterOnLoaded(
                    this,
                    () => _WithDataContext(
                        m =>
                        {
                            // Fills the document from the model and, when the model is enabled,
                            // resets the undo history to this loaded state.
                            _InitialiseDocumentStateFromModel(m.GetSegments(), m.IsEnabled);

                            // Passes the popup, a test for whether the mouse is over the popup or
                            // this view, and an action that closes the popup; the last argument is
                            // an empty action.
                            this.ParentWindowPopupHandler(
                                cache,
                                Popup,
                                () => Popup.IsMouseOver || this.IsMouseOver,
                                () => Popup.IsOpen = false,
                                Actions.Empty<Window, System.Windows.Controls.Primitives.Popup>
                            );

                            // When the model raises StateChangedRedraw, the document is rebuilt
                            // from the model, which also clears the undo and redo stacks if the
                            // model is enabled.
                            cache.SubscribeAndRegister<EventHandler, EventArgs>(
                                e => m.StateChangedRedraw += e,
                                e => m.StateChangedRedraw -= e,
                                _ => _InitialiseDocumentStateFromModel(m.GetSegments(), m.IsEnabled)
                            );
                        }
                    )
                );

                // A new DataContext rebuilds the document; if the new context is not a
                // TaggingViewModel the callback does nothing and the old content stays.
                cache.SubscribeAndRegister<DependencyPropertyChangedEventHandler, DependencyPropertyChangedEventArgs>(
                    e => DataContextChanged += e,
                    e => DataContextChanged -= e,
                    _ => _WithDataContext(
                        m => _InitialiseDocumentStateFromModel(m.GetSegments(), m.IsEnabled)
                    )
                );

                // Focusing the box moves the caret to the end of the document, wherever the user
                // clicked.
                cache.SubscribeAndRegister<RoutedEventHandler, RoutedEventArgs>(
                    h => RichTextBox.GotFocus += h,
                    h => RichTextBox.GotFocus -= h,
                    _ => RichTextBox.CaretPosition = RichTextBox.Document.ContentEnd
                );

                // On Unloaded the registered subscriptions are handed to the cache's dispose hook
                // along with clearing both history stacks.
                cache.BindDisposeOnUnloaded(this, _ClearStack);
            }
        }

        /// <summary>
        /// Runs for every document change, typing or programmatic alike, so programmatic ones are
        /// filtered out first.
        /// </summary>
        private void RichTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (_internalRtbChangeCount > 0)
            {
                // If this is a programmatic change, don't do any of the normal work we would for a user change
                return;
            }

            // Guards the case where the change fires before the named popup element exists.
            if (Popup == null)
            {
                return;
            }

            // Order matters: the popup and search are updated first, then the whole document is
            // read back into merged sections, pushed to the model as a user action, and recorded
            // for undo.
            _AnalysePopupAndSearchFromChange();
            var state = _BuildSectionStateFromDocument(null);
            _WithDataContext(m => m.SetStateUserAction(state, false));
            _PushStateOntoStack(state);
        }

        /// <summary>
        /// Key handling is done in the preview phase so the RichTextBox's own clipboard, undo and
        /// formatting commands never run; only the left Ctrl key is checked here.
        /// </summary>
        private void RichTextBox_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                switch (e.Key)
                {
                    // Each branch returns, so a Ctrl chord never reaches the popup navigation
                    // below.
                    case Key.C:
                        _HandleCopy(e);
                        return;
                    case Key.X:
                        _HandleCut(e);
                        return;
                    case Key.V:
                        _HandlePaste(e);
                        return;
                    case Key.Z:
                        _PerformUndo();
                        e.Handled = true;
                        return;
                    case Key.Y:
                        _PerformRedo();
                        e.Handled = true;
                        return;
                    case Key.B:
                    case Key.I:
                    case Key.U:
                        // Disable/swallow CTRL-B, CTRL-I, CTRL-U behaviours that perform text styling
                        e.Handled = true;
                        return;
                }
            }

            // Without an open popup the keys fall through to the RichTextBox unchanged.
            if (!Popup.IsOpen)
            {
                return;
            }

            // Only keys the popup consumed are marked handled; others, such as Backspace, still
            // edit the text.
            if (_HandleKeyWhenPopupOpen(e))
            {
                e.Handled = true;
            }
        }

        private void _HandleCopy(RoutedEventArgs e)
        {
            var selection = RichTextBox.Selection;
            _SetClipboardFromSelection(selection);
            e.Handled = true;
        }

        /// <summary>
        /// The clipboard is written even when the model is disabled, but the selected text is
        /// removed only when it is enabled; clearing the selection raises a normal text change that
        /// is recorded for undo.
        /// </summary>
        private void _HandleCut(RoutedEventArgs e)
        {
            var selection = RichTextBox.Selection;
            _SetClipboardFromSelection(selection);

            if(_IsModelEnabled())
            {
                selection.Text = "";
            }
            e.Handled = true;
        }

        /// <summary>
        /// Always marks the event handled, so the control never pastes rich content; when the model
        /// is disabled nothing is pasted at all.
        /// </summary>
        private void _HandlePaste(RoutedEventArgs e)
        {
            if (_IsModelEnabled())
            {
                // For now, don't perform any conversion on Markdown that might happen from clipboard (map to text sections)
                var inlines = _ConvertTextToSections(_ClipboardGetTextSafe())
                    .ToImmutableArrayMany(x => _MapToInlinesNoMarkdown(x, true));

                // If text is selection, delete it first
                var selection = RichTextBox.Selection;
                // Replacing an existing selection: it is emptied first and the caret placed at its
                // end before inserting.
                if (!selection.IsEmpty)
                {
                    selection.Text = "";
                    RichTextBox.CaretPosition = selection.End;
                }

                // No pre-insert step is needed for a paste, so the callback just allows it; the
                // caret ends up at the start of the run that holds the text after the paste.
                _InsertSectionAtCaretPosition(
                    inlines,
                    addSpaceAfterInsert: false,
                    fnPerformCustomPreInsertWork: _ => true
                );
            }
            e.Handled = true;
        }

        /// <summary>
        /// Plain text as text sections, one per line, with a newline section between lines.
        /// </summary>
        private static IEnumerable<ISection> _ConvertTextToSections(string text) =>
            (text ?? string.Empty).Replace("\r\n", "\n").Split('\n')
                .SelectMany((line, i) => i == 0 ? new ISection[] { new TextSection(line) } : new ISection[] { TextSection.Newline, new TextSection(line) });

        /// <summary>
        /// Constant switch read by the mouse-move handler below.
        /// </summary>
        private bool _useTooltips => false;

        /// <summary>
        /// When enabled, the tooltip shows the tag under the mouse, or nothing when the pointer is
        /// elsewhere.
        /// </summary>
        private void RichTextBox_OnMouseMove(object sender, MouseEventArgs e)
        {
            if (_useTooltips)
            {
                RichTextBox.ToolTip = _GetToolTip();
            }
        }

        /// <summary>
        /// Caret moves without typing also re-evaluate whether the caret is inside an "@" search.
        /// </summary>
        private void RichTextBox_OnSelectionChanged(object sender, RoutedEventArgs e)
        {
            _AnalysePopupAndSearchFromChange();
        }

        /// <summary>
        /// Keeps the popup open when focus leaves because the user is clicking inside the popup
        /// list.
        /// </summary>
        private void RichTextBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (!Popup.IsMouseOver)
            {
                Popup.IsOpen = false;
            }
        }

        /// <summary>
        /// Repositions the open popup on each layout pass so it follows the box as it resizes or
        /// moves.
        /// </summary>
        private void RichTextBox_OnLayoutUpdated(object sender, EventArgs e)
        {
            var popup = Popup;
            if (popup.IsOpen)
            {
                _LocatePopup();

                // The popup would not move when the parent window moved
                // Need to force a reposition by forcing a change in the offsets
                var offset = popup.HorizontalOffset;
                // Setting the offset to a different value and back makes the popup recompute its
                // screen position; setting it to the same value alone would not.
                popup.HorizontalOffset = offset + 1;
                popup.HorizontalOffset = offset;
            }
        }

        /// <summary>
        /// The context-menu commands share the keyboard handlers, including the enabled check for
        /// cut and paste.
        /// </summary>
        private void MenuItem_OnCut(object sender, RoutedEventArgs e)
        {
            _HandleCut(e);
        }

        private void MenuItem_OnCopy(object sender, RoutedEventArgs e)
        {
            _HandleCopy(e);
        }

        private void MenuItem_OnPaste(object sender, RoutedEventArgs e)
        {
            _HandlePaste(e);
        }

        [CanBeNull]
        private static ImmutableArray<ISection>? _TryReplaceSections(ImmutableArray<ISection> sections, TagItem search)
        {
            var searchTxt = $"{_searchChar}{search.Name}";
            var foundTextSection = sections
                .OfType<TextSection>()
                .Select(x => new { section = x, text = x.Text, index = x.Text.IndexOf(searchTxt) })
                .FirstOrDefault(x => x.index >= 0);

            if (foundTextSection == null)
                return null;

            var text = foundTextSection.text;
            var afterIndex = foundTextSection.index + searchTxt.Length;

            // An empty prefix or suffix yields null, which the filter below drops, so no empty
            // text sections are created.
            var before = foundTextSection.index <= 0
                ? null
                : new TextSection(text.Substring(0, foundTextSection.index), TextSection.StyleFlags.None);

            var tag = new TagSection(search);

            var after = afterIndex >= text.Length
                ? null
                : new TextSection(text.Substring(afterIndex), TextSection.StyleFlags.None);

            var newSections = new ISection[] { before, tag, after }.FilterNotNullImmutableList();

            // The replacement sections are inserted at the found section's position, pushing it
            // after them, and then that original section is removed.
            var startSectionPosition = sections.IndexOf(foundTextSection.section);
            var completeSections = sections
                .InsertRange(startSectionPosition, newSections)
                .Remove(foundTextSection.section);

            return completeSections;
        }

        /// <summary>
        /// Releasing the mouse on the list inserts the currently selected item, so a click picks a
        /// tag.
        /// </summary>
        private void DynamicItemList_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            _InsertSelectedTagItemAtCaretLocation();
        }

        /// <summary>
        /// Example: with the caret in a run "ab|cd" the run becomes "ab@cd" with the caret after
        /// "@" and the popup opens.
        /// </summary>
        private void TagButton_OnClick(object sender, RoutedEventArgs e)
        {
            // This buttons inserts a "@" at the end of the document if the current caret position is not somewhere
            // that we can insert a tagging search char.

            var point = RichTextBox.CaretPosition;
            // Without a paragraph under the caret there is nowhere to put the "@", so the click
            // does nothing.
            if (point.Paragraph?.Inlines == null)
                return;

            // If we can launch the tagging view at the current caret point, do it
            if (point.Parent is Run parentRun)
            {
                _LaunchTagInRunAtPoint(point, parentRun);
                return;
            }

            // Other wise, create a new parent run and move the caret into the run
            //  - Find Paragraph to add a new run to.
            //  - Add run
            //  - Launch, with the caret positioned in the run, ready to be removed.
            if (point.Parent is Paragraph parentParagraph)
            {
                // An empty run is appended at the end of the paragraph, so the "@" goes at the end
                // of the text rather than at the caret.
                var constructRun = _ConstructRun("", default);
                parentParagraph.Inlines.Add(constructRun);

                _LaunchTagInRunAtPoint(constructRun.ContentEnd, constructRun);
                return;
            }

            // Any other caret parent is only logged; no "@" is inserted.
            Log.Error($"Caret Parent: {point.Parent?.GetType()}");
        }

        /// <summary>
        /// A null selection would serialize the whole document, since the section builder then
        /// reads every inline.
        /// </summary>
        private void _SetClipboardFromSelection([CanBeNull] TextSelection selection)
        {
            var sections = _BuildSectionStateFromDocument(selection);
            _ClipboardSetTextSafe(_SerializeSectionsToText(sections));
        }

        /// <summary>
        /// Clipboard access can fail when another process holds it; failures are logged through
        /// PerformSafe instead of thrown.
        /// </summary>
        private static void _ClipboardSetTextSafe([CanBeNull] string text)
        {
            PerformSafe.Action(
                () => Clipboard.SetText(text),
                "Failed to copy text to clipboard"
            );
        }

        /// <summary>
        /// The result of a failed read is whatever PerformSafe returns; paste turns a null into an
        /// empty string before splitting it.
        /// </summary>
        private static string _ClipboardGetTextSafe()
        {
            return PerformSafe.Perform(
                Clipboard.GetText,
                "Failed to get text from clipboard"
            );
        }


        /// <summary>
        /// Decides from the text before the caret whether an "@" search is in progress and drives
        /// the popup: closed when there is no "@", opened with an empty search right after "@",
        /// otherwise filtered by the typed term.
        /// </summary>
        private void _AnalysePopupAndSearchFromChange()
        {
            if (!_WithDataContext(x => x.AllowTagging))
            {
                // If allowed tagging or not, don't insert dynamic tags
                return;
            }

            // Example: text to caret "hi @jo" gives a count of 2 back to "@", so the search starts
            // at index 6 - 2 = 4 and the keyword is "jo".
            var toCaretTxt = _GetTextToCaret();
            var lastSearchPosition = _GetCountBackToChar(toCaretTxt);

            // No "@" anywhere before the caret means no search.
            if (!lastSearchPosition.HasValue)
            {
                Popup.IsOpen = false; // There's no valid search pattern in the string, so close popup
                return;
            }

            // A count of 0 means the caret sits right after "@"; the popup opens with the full
            // list.
            if (lastSearchPosition.Value <= 0)
            {
                _OpenAndLocatePopup();
                return;
            }

            var searchFromIdx = toCaretTxt.Length - lastSearchPosition.Value;
            var keywordSearch = toCaretTxt.Substring(searchFromIdx);

            // Every keystroke in the search updates the model's filter; an empty filter result
            // closes the popup.
            _WithDataContext(
                m =>
                {
                    m.UpdateSearch(keywordSearch);
                    if (m.PossibleItems.None())
                    {
                        Popup.IsOpen = false; // There's no valid search pattern in the string, so close popup
                        return;
                    }

                    // Keeps an existing selection and otherwise preselects the first match, so
                    // Enter or Tab can insert without arrow keys.
                    _SelectFirstPossibleItem(m);

                    if (!Popup.IsOpen)
                    {
                        _OpenAndLocatePopup();
                    }
                }
            );
        }

        /// <summary>
        /// Leaves the selection alone when the model already has one.
        /// </summary>
        private static void _SelectFirstPossibleItem([NotNull] TaggingViewModel m)
        {
            if (m.SelectedItem == null)
            {
                m.SelectedItem = m.PossibleItems.FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns true when the key was consumed by the popup, which makes the caller mark it
        /// handled so the caret and text do not also change.
        /// </summary>
        private bool _HandleKeyWhenPopupOpen(KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Down and Up move the model's selection and count as handled only if an item
                // remains selected and was scrolled into view.
                case Key.Down:
                    {
                        return Popup.IsOpen && _WithDataContext(
                            m =>
                            {
                                m.SelectedDown();
                                return _ScrollSelectedIntoView(m);
                            }
                        );
                    }
                case Key.Up:
                    {
                        return Popup.IsOpen && _WithDataContext(
                            m =>
                            {
                                m.SelectedUp();
                                return _ScrollSelectedIntoView(m);
                            }
                        );
                    }
                // Tab and Enter insert the selected tag instead of inserting a tab or line break;
                // with no selected item they reach the text box.
                case Key.Tab:
                case Key.Return:
                    {
                        return Popup.IsOpen && _InsertSelectedTagItemAtCaretLocation();
                    }
                case Key.Escape:
                    {
                        if (!Popup.IsOpen)
                        {
                            return false;
                        }

                        Popup.IsOpen = false;
                        return true;
                    }
                // Backspace is never consumed; the popup closes when the character about to be
                // deleted is the "@" or when there is no text before the caret.
                case Key.Back:
                    {
                        // Check if we are backspacing away the tagging lead symbol
                        var toCaretTxt = _GetTextToCaret();
                        if (toCaretTxt.Length == 0 || toCaretTxt.Last() == _searchChar)
                        {
                            Popup.IsOpen = false;
                        }
                        return false;
                    }
            }

            return false;
        }

        /// <summary>
        /// Returning false when nothing is selected lets the arrow key move the caret instead.
        /// </summary>
        private bool _ScrollSelectedIntoView(TaggingViewModel m)
        {
            if (m.SelectedItem == null)
                return false;

            DynamicItemList.ScrollIntoView(m.SelectedItem);
            return true;
        }

        /// <summary>
        /// Rewrites the run with "@" at the caret point, then puts the caret right after it and
        /// opens the popup. Example: before "ab" and after "cd" give "ab@cd" and a caret 3
        /// positions into the run.
        /// </summary>
        private void _LaunchTagInRunAtPoint([NotNull] TextPointer point, [NotNull] Run run)
        {
            // Caret point
            var beforeText = point.GetTextInRun(LogicalDirection.Backward);
            var afterText = point.GetTextInRun(LogicalDirection.Forward);

            run.Text = $"{beforeText}@{afterText}";
            // The offset counts from the run's content start, so before-text length plus one lands
            // just after the inserted "@".
            var caretPointsToNext = run.ContentStart.GetPositionAtOffset(beforeText.Length + 1, LogicalDirection.Forward);
            if (caretPointsToNext != null)
            {
                RichTextBox.CaretPosition = caretPointsToNext;
                _OpenAndLocatePopup();
            }
        }

        /// <summary>
        /// Does nothing for a read-only model; otherwise resets the search so the whole list shows,
        /// then opens, focuses and places the popup and preselects the first item.
        /// </summary>
        private void _OpenAndLocatePopup()
        {
            _WithDataContext(m =>
            {
                if (m.IsReadonly)
                    return;

                m.UpdateSearch(string.Empty);
                Popup.IsOpen = true;
                Popup.Focus();
                _LocatePopup();
                _SelectFirstPossibleItem(m);
            });
        }

        /// <summary>
        /// Makes the popup as wide as the text box and places it above a rectangle sized from the
        /// box width and the list's current height.
        /// </summary>
        private void _LocatePopup()
        {
            Popup.Width = RichTextBox.ActualWidth;
            var placementRect = new System.Windows.Rect(
                RichTextBox.RenderTransformOrigin,
                new Size(RichTextBox.ActualWidth, DynamicItemList.ActualHeight)
            );

            Popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
            Popup.PlacementRectangle = placementRect;
        }

        private bool _InsertSelectedTagItemAtCaretLocation()
        {
            var inserted = _WithDataContext(
                m =>
                {
                    var tag = m.SelectedItem;
                    if (tag == null)
                    {
                        return false;
                    }

                    var tagBlock = new InlineUIContainer(_CreateTagBlock(tag));

                    // Passing true adds a space after the tag unless the following text already
                    // starts with one, and puts the caret after that space.
                    return _InsertSectionAtCaretPosition(
                        ImmutableArray.Create<Inline>(tagBlock),
                        addSpaceAfterInsert: true,
                        cp =>
                        {
                            // Recomputed here because the caret may have moved since the search
                            // was analysed.
                            var searchPositionToLast = _GetCountBackToChar(_GetTextToCaret());
                            if (!searchPositionToLast.HasValue)
                            {
                                Log.Information("Could not find search before caret");
                                return false;
                            }

                            // This is to clear the search prefix before the inserted tag, so that it does not show up as text in the TextBox
                            cp.DeleteTextInRun(-(searchPositionToLast.Value + 1));
                            return true;
                        }
                    );
                }
            );

            Popup.IsOpen = false;
            _WithDataContext(m => m.Focus());
            return inserted;
        }

        /// <summary>
        /// Inserts inlines at the caret after a pre-insert callback that can veto the insert by
        /// returning false; on success the caret goes to the start of the run returned by the
        /// insert, or one position into it when a space was added.
        /// </summary>
        private bool _InsertSectionAtCaretPosition(
            ImmutableArray<Inline> insertInlines,
            bool addSpaceAfterInsert,
            Func<TextPointer, bool> fnPerformCustomPreInsertWork
        )
        {
            if (insertInlines.None())
                return false;

            var pointer = RichTextBox.CaretPosition;

            if (!fnPerformCustomPreInsertWork(pointer))
                return false;

            var mainRun = _InsertInlinesAtPosition(pointer, insertInlines, addSpaceAfterInsert);

            if (mainRun == null)
                return false;

            // Move Caret to correct position
            _MoveCaretToPosition(mainRun.ContentStart.GetPositionAtOffset(addSpaceAfterInsert ? 1 : 0));
            return true;
        }

        /// <summary>
        /// Splits the caret's run around the insert point and returns the run that follows the
        /// inserted inlines, which is where the caret is put. Returns null only for an empty insert
        /// list.
        /// </summary>
        [CanBeNull]
        private Run _InsertInlinesAtPosition(
            [NotNull] TextPointer pointer,
            ImmutableArray<Inline> insertInlines,
            bool addSpaceAfterInsert
        )
        {
            if (insertInlines.None())
            {
                return null;
            }

            // A document with no paragraph under the caret gets a new paragraph appended to hold
            // the insert.
            var inlines = pointer.Paragraph?.Inlines;
            if (inlines == null)
            {
                var blocks = RichTextBox.Document.Blocks;
                if (blocks.OfType<Paragraph>().Any())
                {
                    Log.Error("If point Paragraph null, should be no paragraphs in Document");
                }
                var newParagraph = new Paragraph();

                blocks.Add(newParagraph);
                inlines = newParagraph.Inlines;
            }

            // When the caret is not inside a run, an empty run is appended to receive the insert,
            // and the unexpected parent types are logged.
            var run = pointer.Parent as Run;
            if (run == null)
            {
                if (!(pointer.Parent is Paragraph || pointer.Parent is FlowDocument))
                {
                    Log.Error($"Unexpect caret position parent: {pointer.Parent?.GetType()}");
                }

                run = new Run();
                inlines.Add(run);
            }

            var textBefore = pointer.GetTextInRun(LogicalDirection.Backward);
            var textAfter = pointer.GetTextInRun(LogicalDirection.Forward);

            // Caret at the start of the run: the inlines go before the whole run, and that run,
            // optionally prefixed with a space, becomes the follow-up run.
            if (textBefore.IsNullOrEmpty())
            {
                inlines.InsertBefore(run, insertInlines);

                if (addSpaceAfterInsert && !run.Text.StartsWith(" "))
                {
                    run.Text = $" {run.Text}";
                }
                return run;
            }
            else
            {
                // Caret inside the run: the run keeps only the text before the caret, the inlines
                // follow it, and a new run holds the rest. Example: "hello |world" with a space
                // requested gives "hello ", the tag, then " world".
                run.Text = textBefore;

                inlines.InsertAfter(run, insertInlines);

                var afterRun = _ConstructRun((addSpaceAfterInsert && !textAfter.StartsWith(" ")) ? $" {textAfter}" : textAfter, default);

                inlines.InsertAfter(insertInlines.Last(), afterRun);

                return afterRun;
            }
        }

        /// <summary>
        /// GetPositionAtOffset can return null past the end of content, in which case the caret is
        /// left where it is.
        /// </summary>
        private void _MoveCaretToPosition([CanBeNull] TextPointer position)
        {
            if (position != null)
            {
                RichTextBox.CaretPosition = position;
            }
        }

        private TaggedTextBlock _CreateTagBlock(TagItem tag)
        {
            if (_ViewModel == null || !_ViewModel.IsReadonly)
            {
                return new TaggedTextBlock(tag, _TagText(tag))
                {
                    Foreground = _tagBrush
                };
            }
            else
            {
                return new TaggedTextBlock(tag, tag.Name)
                {
                    Foreground = _tagBrushNonEdit,
                    FontWeight = System.Windows.FontWeights.Bold,
                };
            }
        }

        private static string _TagText(TagItem tag) => $"{_searchChar}{tag.Name}";

        /// <summary>
        /// Reads the document, or only the selected part, into sections and merges each run of
        /// consecutive text sections into one. Example: Text("ab"), Text("c"), Tag, Text("d")
        /// becomes Text("abc"), Tag, Text("d"); merged text always gets no style flags.
        /// </summary>
        private ImmutableArray<ISection> _BuildSectionStateFromDocument([CanBeNull] TextSelection selection)
        {
            var allSections = BuildRawSectionsFromDocument(selection, RichTextBox);

            var collapsedSections = new List<ISection>();
            foreach (var currentSection in allSections)
            {
                if (collapsedSections.Any())
                {
                    var previousSection = collapsedSections.Last() as TextSection;
                    if (previousSection != null && currentSection is TextSection currentTextSection)
                    {
                        // Merge both text sections into previous by replacing the previous item in the list with the new combined item
                        collapsedSections[collapsedSections.Count - 1] = new TextSection(
                            previousSection.Text + currentTextSection.Text,
                            TextSection.StyleFlags.None
                        );
                        continue;
                    }
                }

                collapsedSections.Add(currentSection);
            }
            
            return collapsedSections.ToImmutableArray();
        }

        /// <summary>
        /// Walks paragraphs in order, adding a newline section between paragraphs. With a
        /// selection, inlines that end at or before its start are skipped and the walk stops at the
        /// first inline that starts at or after its end.
        /// </summary>
        public static IEnumerable<ISection> BuildRawSectionsFromDocument(
            [CanBeNull] TextSelection selection,
            [NotNull] RichTextBox richTextBox
        )
        {
            var sections = new List<ISection>();
            foreach (var paragraph in richTextBox.Document.Blocks.OfType<Paragraph>())
            {
                if (sections.Any())
                {
                    sections.Add(TextSection.Newline);
                }

                foreach (var inline in paragraph.Inlines)
                {
                    if (selection != null)
                    {
                        if (selection.Start.IsAtOrAfter(inline.ContentEnd))
                        {
                            continue;
                        }

                        if (selection.End.IsAtOrBefore(inline.ContentStart))
                        {
                            return sections;
                        }
                    }

                    var section = _BuildSectionFromInline(selection, inline);
                    sections.AddRange(section);
                }
            }

            return sections;
        }

        /// <summary>
        /// Turns one inline into sections: runs and hyperlink buttons become text clipped to the
        /// selection, tag blocks become tag sections, line breaks and separator lines become
        /// newlines, and spans are expanded recursively; unknown kinds are logged and produce
        /// nothing.
        /// </summary>
        private static IEnumerable<ISection> _BuildSectionFromInline([CanBeNull] TextSelection selection, [NotNull] Inline inline)
        {
            IEnumerable<ISection> Single(ISection sec) => new[] { sec };

            if (inline is Run run)
            {
                string text = _TakeTextRange(run, selection);
                return Single(new TextSection(text, TextSection.StyleFlags.None));
            }
            else if (inline is LineBreak)
            {
                return Single(TextSection.Newline);
            }
            else if (inline is InlineUIContainer container)
            {
                switch (container.Child)
                {
                    case TaggedTextBlock tagBlock:
                        return Single(new TagSection(tagBlock.TagItem));

                    case Button btnBlock:
                        {
                            // Hyperlink buttons are read back by their string content, so a link
                            // rendered as a button copies as its plain URL text.
                            string text = _TakeTextRange(btnBlock.Content as string ?? string.Empty, inline, selection);
                            return Single(new TextSection(text, TextSection.StyleFlags.None));
                        }
                    case System.Windows.Shapes.Line _:
                        // If we come across a line (e.g. for separating sections), we just translate it into a newline
                        return Single(TextSection.Newline);
                    default:
                        Log.Error(
                            "Cannot build section from inline. Unknown container child type: {type}",
                            container.Child.GetType()
                        );
                        return Enumerable.Empty<ISection>();
                }
            }
            else if (inline is Span span)
            {
                return span.Inlines.SelectMany(il => _BuildSectionFromInline(selection, il));
            }

            Log.Error("Cannot build section from inline. Unknown run type: {type}", inline.GetType());
            return Enumerable.Empty<ISection>();
        }

        /// <summary>
        /// Overload for runs that clips the run's own text to the selection.
        /// </summary>
        [CanBeNull]
        private static string _TakeTextRange(Run run, [CanBeNull] TextSelection selection)
        {
            var content = (Inline)run;
            return _TakeTextRange(run.Text, content, selection);
        }

        /// <summary>
        /// Cuts the text to the part inside the selection; offsets are clamped to 0 when the
        /// selection extends past either edge. Example: an 11-character run with the selection
        /// starting 2 symbols in and ending 3 before its end yields length 11 - 2 - 3 = 6, starting
        /// at index 2.
        /// </summary>
        [CanBeNull]
        private static string _TakeTextRange(string text, Inline inlineContent, [CanBeNull] TextSelection selection)
        {
            if (selection == null)
            {
                return text;
            }

            var startOffset = Math.Max(inlineContent.ContentStart.GetOffsetToPosition(selection.Start), 0);
            var endOffset = Math.Max(selection.End.GetOffsetToPosition(inlineContent.ContentEnd), 0);

            var textLength = text.Length - (startOffset) - endOffset;
            return text.SubstringSafe(startOffset, textLength);
        }

        /// <summary>
        /// The caret offset stored with the baseline is measured after the rebuild, when the caret
        /// has been placed at the end of the document.
        /// </summary>
        private void _InitialiseDocumentStateFromModel(ImmutableArray<ISection> sections, bool modelEnabled)
        {
            _SetDocumentState(sections, modelEnabled, null);
            // For a disabled model the existing history and baseline are kept.
            if (modelEnabled)
            {
                _ClearStack();
                _loadedDocumentState = new DocumentState(sections, RichTextBox.Document.ContentStart.GetOffsetToPosition(RichTextBox.CaretPosition));
            }
        }

        /// <summary>
        /// Rebuilds the whole document from sections; the counter is raised for the duration so the
        /// resulting text-changed events are not treated as user edits, and try/finally restores it
        /// even when a mapping throws.
        /// </summary>
        private void _SetDocumentState(
            ImmutableArray<ISection> sections,
            bool modelEnabled,
            int? caretOffset
        )
        {
            _internalRtbChangeCount++;
            try
            {
                var document = RichTextBox.Document;
                document.Blocks.Clear();
                // An empty section list still gets one empty paragraph so the caret has somewhere
                // to go.
                if (sections.Any())
                {
                    _AddSectionsToDocument(sections, document, modelEnabled);
                }
                else
                {
                    document.Blocks.Add(new Paragraph());
                }

                // A null offset, or one past the new content, puts the caret at the end of the
                // document.
                var caretPos = caretOffset != null
                    ? RichTextBox.Document.ContentStart.GetPositionAtOffset(caretOffset.Value)
                    : null;

                RichTextBox.CaretPosition = caretPos ?? RichTextBox.Document.ContentEnd;
            }
            finally
            {
                _internalRtbChangeCount--;
            }
        }

        /// <summary>
        /// Collects consecutive non-Markdown sections into one paragraph; a Markdown section closes
        /// the open paragraph and appends its converted blocks, so the text that follows starts a
        /// new paragraph.
        /// </summary>
        private void _AddSectionsToDocument(
            ImmutableArray<ISection> sections,
            [NotNull] FlowDocument document,
            bool modelEnabled
        )
        {
            Paragraph currentParagraph = null;

            foreach (var section in sections)
            {
                if (section is MarkdownSection markdownSection)
                {
                    // Markdown is rendered only when the model is disabled; in an editable view it
                    // is logged and skipped.
                    if (modelEnabled)
                    {
                        Log.Error("MarkdownSection can only be used in a readonly TaggingView");
                        continue;
                    }

                    if (currentParagraph != null)
                    {
                        // Close off on-going paragraph
                        document.Blocks.Add(currentParagraph);
                        currentParagraph = null;
                    }

                    var mdDocument = Markdown.ToFlowDocument(markdownSection.Markdown);
                    document.Blocks.AddRange(mdDocument.Blocks.ToArray());
                    continue;
                }

                if (currentParagraph == null)
                {
                    currentParagraph = new Paragraph();
                }

                currentParagraph.Inlines.AddRange(_MapToInlinesNoMarkdown(section, modelEnabled));
            }

            if (currentParagraph != null)
            {
                document.Blocks.Add(currentParagraph);
            }
        }

        /// <summary>
        /// Editable text becomes a single plain run so it can be typed into; read-only text is
        /// split so URLs become clickable buttons. Tags become tag blocks either way, and Markdown
        /// or unknown types throw.
        /// </summary>
        private ImmutableArray<Inline> _MapToInlinesNoMarkdown(ISection section, bool modelEnabled)
        {
            switch (section.Type)
            {
                case SectionType.Text:
                    return Mapper<TextSection>.Map<ISection, ImmutableArray<Inline>>(
                        section,
                        t =>
                        {
                            var text = t?.Text ?? string.Empty;
                            if (!modelEnabled)
                            {
                                return _SplitTextIntoRunsAndHyperlinks(text, t?.Style);
                            }
                            else
                            {
                                return _ToInlines(_ConstructRun(text, t?.Style));
                            }
                        }
                    );
                case SectionType.Tag:
                    return Mapper<TagSection>.Map<ISection, ImmutableArray<Inline>>(
                        section,
                        t =>
                        {
                            var tagBlock = new InlineUIContainer(_CreateTagBlock(t.Tag));
                            return _ToInlines(tagBlock);
                        }
                    );
                case SectionType.Markdown:
                    throw new NotSupportedException("SectionType.Markdown - caller should have filtered this out");
                case SectionType.None:
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Splits text into runs and hyperlink buttons around each URL match. Example: in a
        /// 20-character string with a 10-character match at index 4, the result is a run for 0–3, a
        /// button, and a run for 14–19.
        /// </summary>
        private ImmutableArray<Inline> _SplitTextIntoRunsAndHyperlinks([NotNull] string runText, TextSection.StyleFlags? runStyle)
        {
            // Blank or whitespace-only text skips URL matching and keeps its whitespace in one
            // run.
            if (string.IsNullOrWhiteSpace(runText))
            {
                var whiteSpaceOnlyRun = _ConstructRun(runText ?? string.Empty, runStyle);
                return _ToInlines(whiteSpaceOnlyRun);
            }

            MatchCollection matches = UrlMatches.GetUrlMatches(runText);
            if (matches.Count == 0)
            {
                // Check there are any URLs actually in the run at all for performance..
                var runOnly = _ConstructRun(runText, runStyle);
                return _ToInlines(runOnly);
            }

            var prevMatchIndex = 0;
            var inlines = new List<Inline>();
            foreach (Match match in matches)
            {
                if (match.Index > prevMatchIndex)
                {
                    var runBeforeMatch = runText.Substring(prevMatchIndex, match.Index - prevMatchIndex);

                    inlines.Add(_ConstructRun(runBeforeMatch, runStyle));
                }

                var url = match.Value;

                // The button style is looked up for each match; if the "Hyperlink" resource is
                // missing the URL falls back to a plain run and an error is logged.
                var style = PerformSafe.PerformNoLog(() => FindResource("Hyperlink") as Style);
                if (style != null)
                {
                    var btnLink = new Button
                    {
                        Content = url,
                        IsEnabled = true,
                        Command = new RelayCommand(() => _LaunchUrl(url)),
                        Style = style,

                        // When hyperlink is in same line with other texts, it becomes uneven
                        // Setting up the VerticalAlignment to center (which is actually already default)
                        // and VerticalContentAlignment to Center will make sure that it aligns itself nicely
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                        Margin = new System.Windows.Thickness(0, 0, 0, -2),
                    };

                    inlines.Add(new InlineUIContainer(btnLink));
                }
                else
                {
                    Log.Error("Could not find hyperlink button style: {resourceName}", "Hyperlink");
                    inlines.Add(_ConstructRun(url, runStyle));
                }

                // The next plain-text slice starts right after this match.
                prevMatchIndex = match.Index + match.Length;
            }

            if (prevMatchIndex < runText.Length)
            {
                var runAfterLastMatch = runText.Substring(prevMatchIndex);
                inlines.Add(_ConstructRun(runAfterLastMatch, runStyle));
            }

            return inlines.ToImmutableArray();
        }

        /// <summary>
        /// Only Bold and Underline flags are applied; a null style gives an unstyled run.
        /// </summary>
        private static Run _ConstructRun([NotNull] string runText, TextSection.StyleFlags? style)
        {
            var run = new Run(runText);
            if (style.HasValue)
            {
                if (style.Value.HasFlag(TextSection.StyleFlags.Bold))
                {
                    run.FontWeight = System.Windows.FontWeight.FromOpenTypeWeight(700);
                }

                if (style.Value.HasFlag(TextSection.StyleFlags.Underline))
                {
                    run.TextDecorations.Add(System.Windows.TextDecorations.Underline);
                }
            }

            return run;
        }

        /// <summary>
        /// The matched text is turned into a launchable URL before opening, since a match may lack
        /// a scheme.
        /// </summary>
        private static void _LaunchUrl([NotNull] string url)
        {
            var hyperlinkWithScheme = UrlMatches.CreateLaunchableUrl(url);
            _uriOpenerService.Open(hyperlinkWithScheme);
        }

        private static ImmutableArray<Inline> _ToInlines(Inline inline) => ImmutableArray.Create(inline);

        [NotNull]
        private string _SerializeSectionsToText(IEnumerable<ISection> sections)
        {
            return sections.Select(
                section =>
                {
                    switch (section.Type)
                    {
                        case SectionType.Text:
                            return Mapper<TextSection>.Map<ISection, string>(
                                section,
                                t => t.Text
                            );
                        case SectionType.Tag:
                            return Mapper<TagSection>.Map<ISection, string>(
                                section,
                                t => _TagText(t.Tag)
                            );
                        case SectionType.Markdown:
                            throw new NotSupportedException("SectionType.Markdown not expected - clipboard copy ONLY produces Text and Tags");
                        case SectionType.None:
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            ).ToJoinedString();
        }

        private int? _GetCountBackToChar([CanBeNull] string toCaretTxt)
        {
            if (!toCaretTxt.Contains(_searchChar))
                return null;

            return toCaretTxt
                .Reverse()
                .TakeWhile(x => x != _searchChar)
                .Count();
        }

        /// <summary>
        /// Text from the document start to the caret, used for search detection and the Backspace
        /// check.
        /// </summary>
        private string _GetTextToCaret()
        {
            var tr = new TextRange(RichTextBox.Document.ContentStart, RichTextBox.CaretPosition);
            return tr.Text;
        }

        /// <summary>
        /// Returns the tooltip of the tag block under the mouse, or null when the pointer is over
        /// anything else or outside the text.
        /// </summary>
        [CanBeNull]
        private string _GetToolTip()
        {
            var pointer = RichTextBox.GetPositionFromPoint(Mouse.GetPosition(RichTextBox), false);
            if (pointer == null)
            {
                return null;
            }

            if (pointer.Parent is InlineUIContainer parentContainer)
            {
                if (parentContainer.Child is TaggedTextBlock tagBlock)
                {
                    return tagBlock.TagItem.Tooltip;
                }
            }

            return null;
        }

        /// <summary>
        /// Yields false when there is no TaggingViewModel, so cut and paste leave the document
        /// unchanged in that case.
        /// </summary>
        private bool _IsModelEnabled()
        {
            return _WithDataContext(x => x.IsEnabled);
        }

        private void _WithDataContext(Action<TaggingViewModel> action)
        {
            this.WithDataContextOf(
                action,
                logIfFails: false
            );
        }

        private TaggingViewModel _ViewModel => DataContext as TaggingViewModel;

        /// <summary>
        /// The result stays default(T), such as false or null, when the callback does not run,
        /// which callers rely on for "not allowed" answers.
        /// </summary>
        private T _WithDataContext<T>(Func<TaggingViewModel, T> func)
        {
            T result = default(T);
            this.WithDataContextOf<TaggingViewModel>(
                m => result = func(m),
                logIfFails: false
            );

            return result;
        }

        /// <summary>
        /// Clears both history stacks but leaves the loaded baseline in place.
        /// </summary>
        private void _ClearStack()
        {
            _documentUndoStack.Clear();
            _documentRedoStack.Clear();
        }

        /// <summary>
        /// Example: baseline L, then edits A and B give an undo stack of B on A. Undo pops B,
        /// restores A and puts B on the redo stack; a second undo pops A and restores L.
        /// </summary>
        private void _PerformUndo()
        {
            if (_documentUndoStack.Count == 0)
            {
                return;
            }

            // The head of the undo stack is the current state. Undo pops it and restores the state
            // beneath it, or the state last loaded from the model when none remains.
            var undone = _documentUndoStack.Pop();
            var previous = _documentUndoStack.Any()
                ? _documentUndoStack.Peek()
                : _loadedDocumentState;

            _documentRedoStack.Push(undone);

            // The model is updated before the document is rebuilt; the rebuild is not recorded
            // again because it runs with the programmatic-change counter raised.
            _WithDataContext(x => x.SetStateUserAction(previous.Sections, false));
            _SetDocumentState(previous);
        }

        /// <summary>
        /// Moves the newest redo snapshot back onto the undo stack and applies it to both the model
        /// and the document.
        /// </summary>
        private void _PerformRedo()
        {
            if (_documentRedoStack.Count == 0)
            {
                return;
            }

            var redo = _documentRedoStack.Pop();
            _documentUndoStack.Push(redo);

            _WithDataContext(x => x.SetStateUserAction(redo.Sections, false));
            _SetDocumentState(redo);
        }

        /// <summary>
        /// Restores sections and caret offset, mapping them with the model's current enabled flag.
        /// </summary>
        private void _SetDocumentState(DocumentState state)
        {
            _SetDocumentState(
                sections: state.Sections,
                modelEnabled: _IsModelEnabled(),
                caretOffset: state.CaretOffset
            );
        }

        /// <summary>
        /// Records the current sections and caret offset as the new undo head, unless it matches
        /// the head or the history is empty and the sections are too; a small change replaces the
        /// head instead of stacking.
        /// </summary>
        private void _PushStateOntoStack(ImmutableArray<ISection> state)
        {
            var caretOffset = RichTextBox.Document.ContentStart.GetOffsetToPosition(RichTextBox.CaretPosition);
            var builtState = new DocumentState(state, caretOffset);

            var undoStack = _documentUndoStack;
            if (undoStack.Any() ? builtState.SerializeAreSame<DocumentState>(undoStack.Peek()) : builtState.Sections.IsEmpty)
            {
                // If the new state is the same as the head of the undo OR the state is empty, don't push
                return;
            }

            if (undoStack.Any() && _ShouldMergeChangeOnStack(undoStack.Peek(), builtState))
            {
                // Replacing the head folds consecutive keystrokes into one undo step.
                undoStack.Pop(); // If we should merge the changes, pop the head to replace with the merge
            }

            undoStack.Push(builtState);
            // Any new edit invalidates the redo history.
            _documentRedoStack.Clear(); // Clear the redo stack when there's a new change not coming from accepting a "redo"
        }

        /// <summary>
        /// Merge only when both states have the same number of sections, every section keeps its
        /// type, tags are unchanged, and exactly one or no section differs by a single
        /// space-separated word. Example: "the cat" to "the cats" merges; "the cat" to "the cat "
        /// splits into 3 words versus 2 and does not, so a typed space starts a new undo step.
        /// </summary>
        private bool _ShouldMergeChangeOnStack(DocumentState head, DocumentState updated)
        {
            if (head.Sections.Length != updated.Sections.Length)
            {
                return false;
            }

            var changes = head.Sections
                .Zip(
                    updated.Sections,
                    (a, b) =>
                    {
                        // The three anonymous shapes share one type, so the lambda can return any
                        // of them; BlockMerge vetoes the merge, and IsSame marks an untouched
                        // section.
                        var typeChanged = new { BlockMerge = true, IsSame = false };
                        var oneWordChangedInTextSections = new { BlockMerge = false, IsSame = false };
                        var noChanges = new { BlockMerge = false, IsSame = true };

                        if (a.Type != b.Type)
                        {
                            return typeChanged;
                        }

                        switch (a.Type)
                        {
                            case SectionType.Text:
                                {
                                    var textSectionAWords = ((TextSection)a).Text.Split(' ');
                                    var textSectionBWords = ((TextSection)b).Text.Split(' ');

                                    if (textSectionAWords.Length != textSectionBWords.Length)
                                    {
                                        return typeChanged;
                                    }

                                    // Counts word positions whose text differs between the two
                                    // versions.
                                    var diff = textSectionAWords.Zip(textSectionBWords, Object.Equals).Count(x => !x);
                                    switch (diff)
                                    {
                                        case 0:
                                            return noChanges;
                                        case 1:
                                            return oneWordChangedInTextSections;
                                        default:
                                            return typeChanged;
                                    }
                                }
                            case SectionType.Tag:
                                if (((TagSection)a).EqualsSafe((TagSection)b))
                                {
                                    return noChanges;
                                }
                                else
                                {
                                    return typeChanged;
                                }
                            case SectionType.Markdown:
                                throw new NotSupportedException("SectionType.Markdown - Markdown only used in readonly cases");

                            case SectionType.None:
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                )
                .ToImmutableArray();

            if (changes.Any(x => x.BlockMerge))
            {
                return false;
            }

            if (changes.Count(x => !x.IsSame) > 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Handles hyperlink clicks from rendered Markdown, whose command parameter carries the
        /// link target.
        /// </summary>
        private void RichTextBox_OnMarkdownHyperlinkClicked(object sender, ExecutedRoutedEventArgs e)
        {
            _LaunchUrl(e.Parameter.ToString());
        }


        /// <summary>
        /// Immutable snapshot of sections plus caret offset from the document start, used for undo,
        /// redo and the loaded baseline.
        /// </summary>
        private class DocumentState
        {
            public DocumentState(ImmutableArray<ISection> sections, int caretOffset)
            {
                Sections = sections;
                CaretOffset = caretOffset;
            }

            public ImmutableArray<ISection> Sections { get; }
            public int CaretOffset { get; }

            public static DocumentState Empty { get; } = new DocumentState(ImmutableArray<ISection>.Empty, 0);
        }
    }
}
