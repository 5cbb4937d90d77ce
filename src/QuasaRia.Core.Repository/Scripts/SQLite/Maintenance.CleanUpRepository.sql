-- Drops objects deleted more than %%PURGEDAYS%% days ago, then all but the latest
-- %%KEEPVERSIONS%% versions of every object.
DELETE FROM RepositoryObjectProperty WHERE RepositoryObjectId IN
    (SELECT r.Id FROM RepositoryObject r WHERE r.Version = (SELECT MAX(v.Version) FROM RepositoryObject v WHERE v.Id = r.Id) AND r.Deleted = 1 AND r.DateDeleted < datetime('now', '-%%PURGEDAYS%% days'));
DELETE FROM RepositoryObject WHERE Id IN
    (SELECT r.Id FROM RepositoryObject r WHERE r.Version = (SELECT MAX(v.Version) FROM RepositoryObject v WHERE v.Id = r.Id) AND r.Deleted = 1 AND r.DateDeleted < datetime('now', '-%%PURGEDAYS%% days'));
DELETE FROM RepositoryObject WHERE Version <= (SELECT MAX(v.Version) FROM RepositoryObject v WHERE v.Id = RepositoryObject.Id) - %%KEEPVERSIONS%%;
