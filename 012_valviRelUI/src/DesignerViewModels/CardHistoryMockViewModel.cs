/*
 * Builds sample data for the card history view at design time. CreateCard assembles a CardHistory
 * from five changes. Each change comes from _Create, which gives it a fresh Guid id. The
 * constructor wraps every change in a CardChangeViewModel, sets AnyLocalChanges and runs the first
 * entry's expand command, so the designer renders that entry opened. Only the first change carries
 * commands: one Success and one NoChange.
 */
using System;
using System.Collections.Immutable;
using Valvirel.Desktop.PublicDto;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.ReceptionStreamManagement;
using Valvirel.Library.Extensions;

namespace valviRel.UI.DesignerViewModels
{
    public class CardHistoryMockViewModel : ICardHistoryViewModel
    {
        public ImmutableArray<CardChangeViewModel> History { get; }
        public bool AnyLocalChanges { get; }

        public CardHistoryMockViewModel()
        {
            var card = CreateCard();
            // Every CardChange is wrapped with Actions.Empty as the second argument, so no extra
            // action is attached to the entries.
            History = card.History.ToImmutableArray(x =>
                new CardChangeViewModel(x, Actions.Empty));
            AnyLocalChanges = true;
            // Index 0 always exists because CreateCard supplies five changes. The first is the one
            // with commands, so expanding it displays them.
            History[0].ExpandButton.Command.Execute(null);
        }

        public static CardHistory CreateCard()
        {
            // The first argument is null with the ! operator, which only silences the nullable
            // warning. The closing true is passed straight to CardHistory.
            return new((null)!, new[]
            {
                _Create("James", _DisplayDate(DateTime.Now), commands: new[]
                {
                    new ContentCommandDisplay(default(ContentCommandData), ContentResultType.Success, "Mystery Command",
                        new ContentCommandDescription("Test", ImmutableArray<string>.Empty, ImmutableArray.Create("Value1", "Value 4"))),
                    new ContentCommandDisplay(default(ContentCommandData), ContentResultType.NoChange, "No Op",
                        new ContentCommandDescription("Test No op", ImmutableArray<string>.Empty, ImmutableArray<string>.Empty))
                }.ToImmutableArray()),
                _Create("Dr Benny Mc Benny", _DisplayDate(DateTime.Now.AddMonths(-1))),
                _Create("Lorna Van Lorna", _DisplayDate(DateTime.Now.AddMonths(-3))),
                _Create("Nurse Jacob", _DisplayDate(DateTime.Now.AddYears(-1))),
                _Create("A really long name yeah", "88:88 HHH 88/88/88"),
            }.ToImmutableArray(), true);
        }

        /// <summary>
        /// When commands is omitted it is null and becomes an empty array, so those changes show no
        /// commands.
        /// </summary>
        static CardChange _Create(string name, string date, 
            ImmutableArray<ContentCommandDisplay>? commands = default) => new(
            Guid.NewGuid().ToString(), name, date, commands ?? ImmutableArray<ContentCommandDisplay>.Empty);

        /// <summary>
        /// The pattern is 24-hour time, then the abbreviated day name, then day/month/two-digit
        /// year.
        /// </summary>
        static string _DisplayDate(DateTime dt) => $"{dt:HH:mm ddd dd/MM/yy}";
    }
}
