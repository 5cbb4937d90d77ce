-- Writes the next version of folder {0}; a value not given ([Column]) is taken from the latest version.
INSERT INTO RepositoryFolder (Id, Name, ParentId, Type, DateModified, ModifiedBy, Deleted, DateDeleted, DeletedBy, Description, Version)
SELECT {0}, {1}, {2}, {3}, {4}, {5}, COALESCE({6}, 0), {7}, {8}, {9}, COALESCE(f.Version, 0) + 1
FROM (SELECT 1) AS one LEFT JOIN RepositoryFolder f ON f.Id = {0} AND f.Version = (SELECT MAX(v.Version) FROM RepositoryFolder v WHERE v.Id = f.Id);
