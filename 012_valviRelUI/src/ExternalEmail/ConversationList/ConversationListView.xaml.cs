/*
 * Code-behind for the conversation list, which only loads its XAML, plus two selectors that pick
 * an item container style and a data template by the runtime type of each list item. Items tied to
 * no patient get the warning style, the loading-more marker gets its own style and template, and
 * anything unrecognised falls back to the defaults.
 */
using System.Diagnostics.CodeAnalysis;
using MahApps.Metro.Controls;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using Valvirel.Library.Extensions;
using Valvirel.Library.RX.Extensions;
using valviRel.Shared.Patient;

namespace valviRel.UI.ExternalEmail.ConversationList;

public partial class ConversationListView : UserControl
{
    public ConversationListView()
    {
        InitializeComponent();
    }
}

internal class TopicSummaryContainerStyleSelector : StyleSelector
{
    public Style DefaultStyle { get; set; }
    public Style WarningStyle { get; set; }
    public Style LoadingMoreStyle { get; set; }

    public override Style SelectStyle(object item, DependencyObject container)
    {
        switch (item)
        {
            // A topic summary is a warning when its conversation's patient has no identity;
            // ConversationSummary uses IsUnmatched instead.
            case ExternalEmailTopicSummaryViewModel topicSummaryViewModel:

                return topicSummaryViewModel.EmailConversation.Patient.PatientIdentity != null
                    ? DefaultStyle
                    : WarningStyle;

            case ConversationSummary conversationSummary:

                return conversationSummary.PatientIdentity.IsUnmatched()
                    ? WarningStyle
                    : DefaultStyle;

            case LoadingMoreMarker _:
                return LoadingMoreStyle;
        }

        return DefaultStyle;
    }
}

internal class ConversationListItemStyleSelector : DataTemplateSelector
{
    public DataTemplate DefaultTemplate { get; set; }
    public DataTemplate LoadingMoreTemplate { get; set; }

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        switch (item)
        {
            // Only the marker gets a different template; ConversationSummary and any other item
            // share DefaultTemplate.
            case ConversationSummary _:

                return DefaultTemplate;

            case LoadingMoreMarker _:
                return LoadingMoreTemplate;
        }

        return DefaultTemplate;
    }
}
