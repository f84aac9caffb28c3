/*
 * Rich text box that rebuilds its whole document from FormattedTextSegments: the property's change
 * callback and its CLR setter both call RenderTextSegments, which replaces all blocks with a
 * single paragraph.
 */
using System.Collections.Immutable;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Valvirel.Library.Extensions;

namespace valviRel.UI.Shared
{
	/// <summary>
	/// Interaction logic for DynamicRichTextBox.xaml
	/// </summary>
	public partial class DynamicRichTextBox : RichTextBox
	{
		public static readonly DependencyProperty FormattedTextSegmentsProperty = DependencyProperty.Register(
			nameof(FormattedTextSegments),
			typeof(ImmutableArray<TextSegmentViewModel>),
			typeof(DynamicRichTextBox),
			new FrameworkPropertyMetadata(FormattedTextSegmentsProperty_Changed));

		public DynamicRichTextBox()
		{
			InitializeComponent();
		}

		public ImmutableArray<TextSegmentViewModel> FormattedTextSegments
		{
		    get => (ImmutableArray<TextSegmentViewModel>) GetValue(FormattedTextSegmentsProperty);
		    set
		    {
		    	SetValue(FormattedTextSegmentsProperty, value);
		    	RenderTextSegments();
		    }
		}

		/// <summary>
		/// Each segment becomes a Run in its FontWeight; a segment with a Hyperlink command is
		/// wrapped in a Hyperlink bound to that command and coloured blue, so plain and clickable
		/// text share one paragraph in segment order.
		/// </summary>
		public void RenderTextSegments()
		{
			Document.Blocks.Clear();
			var para = new Paragraph();
			FormattedTextSegments.ForEach(x =>
			{
				var run = new Run(x.Text)
				{
					FontWeight = x.FontWeight
				};

				Inline inline = x.Hyperlink != null ? new System.Windows.Documents.Hyperlink(run)
				{
					Command = x.Hyperlink
				} : run;
				
				if (x.Hyperlink != null)
				{
					inline.Foreground = BrushesHelper.Blue.Intensity100;
				}

				para.Inlines.Add(inline);
			});
			Document.Blocks.Add(para);
		}

		private static void FormattedTextSegmentsProperty_Changed(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
		{
			((DynamicRichTextBox)dependencyObject).RenderTextSegments();
		}
	}
}
