-- Creates or changes RepositoryRelationship {0}; a value not given ([Column]) keeps the stored one.
INSERT OR REPLACE INTO RepositoryRelationship (Id, PrimaryRepositoryObjectId, ForeignRepositoryObjectId, RelationshipType, DateModified, ModifiedBy, Deleted, DateDeleted, DeletedBy, Comments, Version)
SELECT {0}, {1}, {2}, {3}, {4}, {5}, COALESCE({6}, 0), {7}, {8}, {9}, COALESCE(t.Version, 0) + 1
FROM (SELECT 1) AS one LEFT JOIN RepositoryRelationship t ON t.Id = {0};
