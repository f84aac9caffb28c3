/*
 * Defines the immutable content tree that commands work on. A model holds entries and entity
 * mappings, and each entry holds details (titled sections with body lines) and entity data. Every
 * type exposes only getters, and each With... method returns a new instance with one field
 * replaced while sharing the rest. A command therefore builds a new model from the inside out, and
 * the earlier model stays as it was.
 */
namespace Valvirel.Desktop.PublicDto
{
    using System.Collections.Immutable;

    public class ContentModel
    {
        /// <summary>
        /// Built from ImmutableArray.Empty rather than default arrays, because a default
        /// ImmutableArray throws on Add, Any and enumeration; starting from this instance keeps
        /// those calls usable.
        /// </summary>
        public static ContentModel Empty { get; } = new ContentModel(ImmutableArray<ContentEntry>.Empty, ImmutableArray<ContentEntityMappingData>.Empty);

        public ContentModel(ImmutableArray<ContentEntry> entries, ImmutableArray<ContentEntityMappingData> entityMappings)
        {
            this.Entries = entries;
            this.EntityMappings = entityMappings;
        }

        public ImmutableArray<ContentEntry> Entries { get; }

        public ImmutableArray<ContentEntityMappingData> EntityMappings { get; }

        /// <summary>
        /// Only the entries array is swapped; EntityMappings is the same array, so a command that
        /// touches one entry yields a model sharing its mappings with the old one.
        /// </summary>
        public ContentModel WithEntries(ImmutableArray<ContentEntry> entries)
        {
            return new ContentModel(entries, this.EntityMappings);
        }

        public ContentModel WithMappings(ImmutableArray<ContentEntityMappingData> entityMappings)
        {
            return new ContentModel(this.Entries, entityMappings);
        }
    }

    /// <summary>
    /// ContentEntry does not override Equals here, so ImmutableArray.Replace and Remove on Entries
    /// match by reference. Callers must pass the very instance read from the array they are
    /// changing; otherwise Replace throws.
    /// </summary>
    public class ContentEntry
    {
        public ContentEntry(string id, string title, bool isVisible, ImmutableArray<string> searchTerms, ContentEntityDetails entityDetails)
        {
            this.Id = id;
            this.Title = title;
            this.IsVisible = isVisible;
            this.SearchTerms = searchTerms;
            this.EntityDetails = entityDetails;
        }

        /// <summary>
        /// Gives the new entry no search terms and the shared ContentEntityDetails.Empty, so it
        /// starts with no sections and no entity data.
        /// </summary>
        public static ContentEntry CreateEmpty(string id, string title, bool isVisible)
        {
            return new ContentEntry(id, title, isVisible, ImmutableArray<string>.Empty, ContentEntityDetails.Empty);
        }

        public string Id { get; }

        public string Title { get; }

        public bool IsVisible { get; }

        public ImmutableArray<string> SearchTerms { get; }

        public ContentEntityDetails EntityDetails { get; }

        public ContentEntry WithUpdatedTitle(string title)
        {
            return new ContentEntry(this.Id, title, this.IsVisible, this.SearchTerms, this.EntityDetails);
        }

        /// <summary>
        /// Copies every other field and replaces only IsVisible.
        /// </summary>
        public ContentEntry WithUpdatedVisible(bool isProductionVisible)
        {
            return new ContentEntry(this.Id, this.Title, isProductionVisible, this.SearchTerms, this.EntityDetails);
        }

        public ContentEntry WithUpdatedSearch(ImmutableArray<string> searchTerms)
        {
            return new ContentEntry(this.Id, this.Title, this.IsVisible, searchTerms, this.EntityDetails);
        }

        public ContentEntry WithUpdatedDetails(ContentEntityDetails details)
        {
            return new ContentEntry(this.Id, this.Title, this.IsVisible, this.SearchTerms, details);
        }
    }

    /// <summary>
    /// Groups the two per-entry lists, sections and entity data; each With... method replaces one
    /// list and keeps the other.
    /// </summary>
    public class ContentEntityDetails
    {
        /// <summary>
        /// Shared by every entry made through ContentEntry.CreateEmpty; because the type has no
        /// setters, a change to one entry cannot reach another through this instance.
        /// </summary>
        public static ContentEntityDetails Empty { get; } = new ContentEntityDetails(ImmutableArray<ContentDetail>.Empty, ImmutableArray<ContentEntityData>.Empty);

        public ContentEntityDetails(ImmutableArray<ContentDetail> details, ImmutableArray<ContentEntityData> entities)
        {
            this.Details = details;
            this.Entities = entities;
        }

        public ImmutableArray<ContentDetail> Details { get; }

        public ImmutableArray<ContentEntityData> Entities { get; }

        public ContentEntityDetails WithUpdatedDetails(ImmutableArray<ContentDetail> details)
        {
            return new ContentEntityDetails(details, this.Entities);
        }

        public ContentEntityDetails WithUpdatedEntities(ImmutableArray<ContentEntityData> entities)
        {
            return new ContentEntityDetails(this.Details, entities);
        }
    }

    /// <summary>
    /// Commands in these files treat Id and SectionTitle as unique within one entry's Details.
    /// Creation rejects either kind of duplicate, and a title update rejects a title already used
    /// by another section.
    /// </summary>
    public class ContentDetail
    {
        public ContentDetail(string id, string sectionTitle, ImmutableArray<string> body)
        {
            this.Id = id;
            this.SectionTitle = sectionTitle;
            this.Body = body;
        }

        public string Id { get; }

        public string SectionTitle { get; }

        public ImmutableArray<string> Body { get; }

        public ContentDetail WithUpdatedTitle(string sectionTitle)
        {
            return new ContentDetail(this.Id, sectionTitle, this.Body);
        }

        public ContentDetail WithUpdatedBody(ImmutableArray<string> body)
        {
            return new ContentDetail(this.Id, this.SectionTitle, body);
        }
    }

    /// <summary>
    /// Rank is nullable, and CreateEntityDetailContentCommand creates records with it set to null.
    /// There is no With... method for CanBeUsed or Rank, so changing those needs the constructor.
    /// </summary>
    public class ContentEntityData
    {
        public ContentEntityData(string entityId, bool canBeUsed, int? rank, ImmutableArray<string> comments)
        {
            this.EntityId = entityId;
            this.CanBeUsed = canBeUsed;
            this.Rank = rank;
            this.Comments = comments;
        }

        public string EntityId { get; }

        public bool CanBeUsed { get; }

        public int? Rank { get; }

        public ImmutableArray<string> Comments { get; }

        public ContentEntityData WithUpdatedEntityId(string newEntityId)
        {
            return new ContentEntityData(newEntityId, this.CanBeUsed, this.Rank, this.Comments);
        }

        public ContentEntityData WithUpdatedComment(ImmutableArray<string> comments)
        {
            return new ContentEntityData(this.EntityId, this.CanBeUsed, this.Rank, comments);
        }
    }

    /// <summary>
    /// Links an EntityId to a type, a display name and external system records; description code
    /// looks names up here by EntityId and gets null when no mapping matches.
    /// </summary>
    public class ContentEntityMappingData
    {
        public ContentEntityMappingData(string entityId, ContentEntityType entityType, string entityName, ImmutableArray<ContentMapExternalEntity> externalEntities)
        {
            this.EntityType = entityType;
            this.EntityId = entityId;
            this.EntityName = entityName;
            this.ExternalEntities = externalEntities;
        }

        public string EntityId { get; }

        public ContentEntityType EntityType { get; }

        public string EntityName { get; }

        public ImmutableArray<ContentMapExternalEntity> ExternalEntities { get; }

        public ContentEntityMappingData WithUpdatedName(string name)
        {
            return new ContentEntityMappingData(this.EntityId, this.EntityType, name, this.ExternalEntities);
        }

        public ContentEntityMappingData WithUpdatedType(ContentEntityType type)
        {
            return new ContentEntityMappingData(this.EntityId, type, this.EntityName, this.ExternalEntities);
        }
    }

    /// <summary>
    /// A plain pair of external system id and name, with no update methods.
    /// </summary>
    public class ContentMapExternalEntity
    {
        public ContentMapExternalEntity(string externalSystemId, string externalSystemName)
        {
            this.ExternalSystemId = externalSystemId;
            this.ExternalSystemName = externalSystemName;
        }

        public string ExternalSystemId { get; }

        public string ExternalSystemName { get; }
    }
}
