/*
 * Collects validation results of one type, plus two optional character-count display strings.
 * Validations and Failures each build a new immutable array from the list on every read, so later
 * Add calls leave arrays already returned unchanged.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using Valvirel.Library.Extensions;

namespace valviRel.Desktop.Shared.MessageValidation
{
    public class MessageValidations<T> where T : BaseMessageValidity
    {
        public string CharacterCountDisplayShort { get; }
        public string CharacterCountDisplayExtended { get; }

        private readonly IList<T> _validations = new List<T>();

        public MessageValidations(string characterCountDisplay =null,string characterCountDisplayExtended = null)
        {
            CharacterCountDisplayShort = characterCountDisplay;
            CharacterCountDisplayExtended = characterCountDisplayExtended;
        }

        public void Add(T messageValidity)
        {
            _validations.Add(messageValidity);
        }

        public ImmutableArray<T> Validations => _validations.ToImmutableArray();

        public int Count => _validations.Count;

        /// <summary>
        /// Keeps only entries whose IsFailure returns true.
        /// </summary>
        public ImmutableArray<T> Failures => _validations.FilterToImmutableArray(x => x.IsFailure());
    }
}
