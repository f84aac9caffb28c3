/*
 * Turns one command result DTO into display values: a message, a brush coloured by result type,
 * the command description, and the before and after value lines. A Success result shows both
 * original and updated values, a NoChange result shows only the original, and a Failed result
 * shows neither. ShowComparison then hides the comparison block whenever both arrays are empty. A
 * result type of None, or any undeclared value, throws during construction.
 */
namespace valviRel.UI.ReceptionStreamManagement
{
    using System;
    using System.Collections.Immutable;
    using System.Windows.Media;

    using Valvirel.Library.Extensions;

    using valviRel.ServiceLayer.Entities;

    public class ContentCommandDisplayViewModel : ViewModelBase
    {
        public ContentCommandDisplayViewModel(ContentCommandDisplay dto)
        {
            ResultMessage = dto.ResultMessage;
            var comparison = dto.Description;
            CommandDescription = comparison.CommandDescription;

            // The result type decides both the colour and which value lists are kept. Any list
            // that is dropped is set to an empty array rather than left at its default, which
            // keeps Any() safe to call in ShowComparison.
            switch (dto.ResultType)
            {
                case Valvirel.Desktop.PublicDto.ContentResultType.Success:
                    ResultBrush = BrushesHelper.Green.Intensity100;
                    OriginalValue = comparison.OriginalValue;
                    UpdatedValue = comparison.UpdatedValue;
                    break;
                
                case Valvirel.Desktop.PublicDto.ContentResultType.NoChange:
                    ResultBrush = BrushesHelper.Orange.Intensity100;
                    OriginalValue = comparison.OriginalValue;
                    UpdatedValue = ImmutableArray<string>.Empty;
                    break;
                
                case Valvirel.Desktop.PublicDto.ContentResultType.Failed:
                    ResultBrush = BrushesHelper.Red.Intensity100;
                    OriginalValue = ImmutableArray<string>.Empty;
                    UpdatedValue = ImmutableArray<string>.Empty;
                    break;

                case Valvirel.Desktop.PublicDto.ContentResultType.None:
                default:
                    // None is grouped with undeclared enum values, so a DTO that carries no result
                    // can never be displayed.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public string ResultMessage { get; }

        /// <summary>
        /// This is true only when the message contains text that is not whitespace. For example, a
        /// message made of spaces alone hides the message area.
        /// </summary>
        public bool ShowResultMessage => !ResultMessage.IsNullEmptyOrWhiteSpace();

        public Brush ResultBrush { get; }

        public string CommandDescription { get; }

        /// <summary>
        /// A Failed result always gives false here. A NoChange result with a single original line
        /// gives true. A Success result whose two comparison arrays are both empty also gives
        /// false.
        /// </summary>
        public bool ShowComparison => OriginalValue.Any() || UpdatedValue.Any();

        public ImmutableArray<string> OriginalValue { get; }

        public ImmutableArray<string> UpdatedValue { get; }
    }
}
