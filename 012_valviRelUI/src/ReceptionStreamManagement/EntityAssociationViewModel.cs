/*
 * Builds a filterable grid with one row per reason for calling and one three-state cell per
 * entity, and sends cell changes back to the service. The constructor combines the reasons and
 * entities streams and builds sorted header and rows on the thread pool. Only when the header or
 * rows differ from the last raw snapshot are they stored on the dispatcher and refiltered.
 * _PerformFilter derives the visible Header and Rows from that raw snapshot and the two filter
 * strings, and it reruns whenever either filter changes. Each EntityCheckBox cycles its own state
 * on click and reports the new state through a callback captured when its row was built.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Extensions;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using valviRel.UI.Shared;
using System.Windows.Media;

namespace valviRel.UI.ReceptionStreamManagement
{
    public class EntityAssociationViewModel : ViewModelBase, IEntityAssociationViewModel, IDisposable
    {
        private readonly IDisposable _diposable;
        private ImmutableArray<ReasonEntity> _rawHeader = ImmutableArray<ReasonEntity>.Empty;
        private ImmutableArray<ReasonEntityRow> _rawRows = ImmutableArray<ReasonEntityRow>.Empty;
        private ImmutableArray<string> _header = ImmutableArray<string>.Empty;
        private ImmutableArray<ReasonEntityRow> _rows = ImmutableArray<ReasonEntityRow>.Empty;

        private string _userFilter;
        private string _cardFilter;

        public EntityAssociationViewModel(IDesktopSchedulerProvider schedulerProvider, IReceptionStreamContentService service)
        {
            // CombineLatest emits once both streams have produced a value, then again on every
            // later value from either, pairing the latest of each, so a change to reasons or to
            // entities alone rebuilds the whole grid.
            _diposable = service.GetObservableAllReasonsForCalling()
                .CombineLatest(service.GetObservableEntities(), Tuple.Create)
                .ObserveOn(schedulerProvider.ThreadPool)
                .Select(tup =>
                {
                    ImmutableArray<ReasonForCalling> reasons = tup.Item1.Reasons.OrderBySafe(x => x.Reason).ToImmutableArray();
                    // Every row's checkboxes are built by walking this sorted header, so cell
                    // order in each row matches column order.
                    ImmutableArray<ReasonEntity> header = tup.Item2.OrderBySafe(x => x.EntityType).ThenBySafe(x => x.EntityName).ToImmutableArray();
                    ImmutableArray<ReasonEntityRow> rows = reasons.ToImmutableArray(c =>
                    {
                        // Flattens each section's entity data into section/entity pairs, so an
                        // entity's state comes from the type of the section that lists it.
                        IEnumerable<ParentChild<ReasonSectionInfo, ReasonEntityData>> dicDataFlat = c.Sections.SelectPairwiseChildren(x => x.EntityData);
                        ImmutableDictionary<string, CheckedType> mapChecked = dicDataFlat.ToImmutableDictionaryOnKey(x => x.Child.EntityId,
                            x => _ToChecked(x.Parent.Type));

                        ImmutableArray<EntityCheckBox> checkBoxes = header.ToImmutableArray(x =>
                        {
                            string entityId = x.EntityId;
                            string entityName = x.EntityName;
                            // An entity listed in no section for this reason gets None.
                            CheckedType checkType =
                                mapChecked.TryGetStruct(x.EntityId) ??
                                CheckedType.None;
                            // The callback captures this reason and entity id, so a click on the
                            // cell forwards only that cell's change.
                            return new EntityCheckBox(entityId, entityName, checkType, ch => service.ChangeEntityAssociation(c, x.EntityId, ch));
                        });

                        return new ReasonEntityRow(c.Reason, checkBoxes);
                    });

                    // Rows compare by card and by each checkbox's id, name and Brush; Brush
                    // encodes the state, so a single cell going from On to Off changes Brush from
                    // accent to red, makes isSameRow false and republishes the grid.
                    bool isSameHeader = _rawHeader.SequenceEqualByField(header, x => new { x.EntityName, x.EntityType });
                    bool isSameRow = _rawRows.SequenceEqualsByFunction(rows, (a, b) =>
                        a.Card == b.Card &&
                        a.CheckBoxes.SequenceEqualByField(b.CheckBoxes, x => new { x.Id, x.Name, x.Brush }));

                    bool areSame = isSameHeader && isSameRow;
                    
                    return new
                    {
                        rows = rows,
                        header = header,
                        areSame = areSame
                    };
                })
                .ObserveOn(schedulerProvider.Dispatcher)
                .Where(x => x.areSame == false)
                .Subscribe(data =>
            {
                // Both raw snapshots are replaced before filtering, so _PerformFilter works on the
                // new data.
                _rawHeader = data.header;
                _rawRows = data.rows;
                _PerformFilter();
            });
        }

        /// <summary>
        /// Only these two section types mark a cell; any other type reads as None (unchecked).
        /// </summary>
        private CheckedType _ToChecked(ReasonInfoType type)
        {
            switch (type)
            {
                case ReasonInfoType.Appropriate: return CheckedType.On;
                case ReasonInfoType.NotAppropriate: return CheckedType.Off;
                default: return CheckedType.None;
            }
        }

        public ImmutableArray<string> Header
        {
            get => _header;
            private set => SetProperty(ref _header, value);
        }

        public ImmutableArray<ReasonEntityRow> Rows
        {
            get => _rows;
            private set => SetProperty(ref _rows, value);
        }

        public string UserFilter
        {
            get => _userFilter;
            set => SetPropertyWithAction(ref _userFilter, value, _ => _PerformFilter());
        }

        public string CardFilter
        {
            get => _cardFilter;
            set => SetPropertyWithAction(ref _cardFilter, value, _ => _PerformFilter());
        }


        public void Dispose()
        {
            _diposable.Dispose();
        }


        private void _PerformFilter()
        {
            // A column is kept when UserFilter matches its entity name or its type description;
            // rows are matched separately on Card by CardFilter.
            ImmutableArray<ReasonEntity> filteredHeader = _rawHeader.FilterWithSearches(
                x => ImmutableArray.Create(x.EntityName, x.EntityType.GetDescription()),
                UserFilter);
            Header = filteredHeader.ToImmutableArray(x => x.EntityName);

            ImmutableArray<ReasonEntityRow> filteredRows = _rawRows.FilterWithSearch(x => x.Card, CardFilter);
            ImmutableHashSet<string> filteredHeaderKey = filteredHeader.ToImmutableHashSet(x => x.EntityId);

            // When no column was filtered out, rows are used as they are; otherwise each row keeps
            // only the checkboxes whose id is still in the header. For example, with 5 raw
            // entities and 2 kept, every row is rebuilt with 2 cells, so the cells line up with
            // Header.
            ImmutableArray<ReasonEntityRow> allFiltered = filteredHeader.Length == _rawHeader.Length
                ? filteredRows
                : filteredRows.ToImmutableArray(x => x.CloneForFilter(filteredHeaderKey));
            Rows = allFiltered;
        }
    }

    /// <summary>
    /// One grid row: the reason text and its cells, in header order.
    /// </summary>
    public class ReasonEntityRow
    {
        public ReasonEntityRow(string card, ImmutableArray<EntityCheckBox> checkBoxes)
        {
            Card = card;
            CheckBoxes = checkBoxes;
        }

        public string Card { get; }

        public ImmutableArray<EntityCheckBox> CheckBoxes { get; }

        /// <summary>
        /// Builds a new row with the same card and only the cells whose entity id is in headerKeys,
        /// keeping their order.
        /// </summary>
        public ReasonEntityRow CloneForFilter(ImmutableHashSet<string> headerKeys)
        {
            return new ReasonEntityRow(Card,
                CheckBoxes.FilterToImmutableArray(x => headerKeys.Contains(x.Id)));
        }
    }

    /// <summary>
    /// One grid cell: holds a three-state value that it shows through Brush and reports through the
    /// callback.
    /// </summary>
    public class EntityCheckBox : ViewModelBase
    {
        private CheckedType _type;
        private readonly Action<CheckedType> _fnSetChecked;

        public EntityCheckBox(string id, string name, CheckedType type, Action<CheckedType> fnSetChecked)
        {
            _type = type;
            _fnSetChecked = fnSetChecked;
            Id = id;
            Name =  name;
        }

        public string Id { get; }

        public string Name { get; }

        /// <summary>
        /// Maps the three states to white for None, the accent brush for On and red for Off.
        /// </summary>
        public Brush Brush
        {
            get
            {
                switch (_type)
                {
                    case CheckedType.None: return BrushesHelper.GreyScale.White;
                    case CheckedType.On: return BrushesHelper.AccentColourBrush;
                    case CheckedType.Off: return BrushesHelper.Red.Intensity100;
                    default: throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// The local state and the Brush notification come first, so the cell updates before the
        /// service callback runs.
        /// </summary>
        public void ChangeChecked()
        {
            _type = _RotateType(_type);
            OnPropertyChangedExplicit(nameof(Brush));
            _fnSetChecked(_type);
        }

        /// <summary>
        /// Cycles None to On, On to Off and Off back to None, so three clicks return a cell to its
        /// starting state.
        /// </summary>
        private CheckedType _RotateType(CheckedType type)
        {
            switch (type)
            {
                case CheckedType.None: return CheckedType.On;
                case CheckedType.On: return CheckedType.Off;
                case CheckedType.Off: return CheckedType.None;
                default: throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
