-- The sample network's data for one server's database, loaded with psql -v server=cuc-hq or -v server=cuc-branch.
-- cuc-hq (location loc-hq) is a cluster with cuc-hq-sub, whose database is a copy of this one; cuc-branch
-- (location loc-br) stands alone.
CREATE TEMP TABLE servers (servername varchar(64), ipaddress varchar(40), locationobjectid varchar(64), clusterstate int, haveprimarytoken smallint);
INSERT INTO servers VALUES ('cuc-hq', '127.0.0.2', 'loc-hq', 2, 1), ('cuc-hq-sub', '127.0.0.3', 'loc-hq', 2, 0), ('cuc-branch', '127.0.0.4', 'loc-br', 1, 1);
INSERT INTO vw_vmsserver SELECT ipaddress, servername, clusterstate, haveprimarytoken FROM servers
	WHERE locationobjectid = (SELECT locationobjectid FROM servers WHERE servername = :'server');

INSERT INTO vw_locationvms SELECT objectid, displayname, 1, hostaddress, lastusnack, lastusnreceived, lastusnsent, systemversion,
	CASE WHEN hostaddress = :'server' THEN 1 ELSE 0 END, smtpdomain FROM (VALUES
	('loc-hq', 'Headquarters', 'cuc-hq', 1480, 1502, 1502, '14.0.1.10000-1', 'hq.example.com'),
	('loc-br', 'Branch office', 'cuc-branch', 2210, 2210, 2210, '12.5.1.10000-2', 'branch.example.com'))
	AS l (objectid, displayname, hostaddress, lastusnack, lastusnreceived, lastusnsent, systemversion, smtpdomain);

-- Each server's neighbour: cuc-hq has not synchronised with the branch since its last sync and has a retry queue.
INSERT INTO vw_localnetwork SELECT objectid, displayname, locationobjectid, lastusn, maxusn, timeoflastsync::timestamp, objectcount, status, warningmode, role
	FROM (VALUES
	('cuc-hq', 'ln-br', 'Branch office', 'loc-br', 1480, 1502, '2026-12-14 05:40:00', 25, 0, 0, 1),
	('cuc-branch', 'ln-hq', 'Headquarters', 'loc-hq', 2210, 2210, '2026-12-14 06:10:00', 31, 1, 0, 1))
	AS n (servername, objectid, displayname, locationobjectid, lastusn, maxusn, timeoflastsync, objectcount, status, warningmode, role)
	WHERE servername = :'server';
INSERT INTO vw_vnmaplocationhttps SELECT 'loc-hq', 7 WHERE :'server' = 'cuc-hq';

-- The directory: what each server holds of each object, and at which version (NULL: the server does not hold it).
-- For each kind, one object of loc-hq is missing on cuc-branch and one is out of date there; one of loc-br is
-- orphaned on cuc-hq and one is missing there. VPIM locations have no version.
CREATE TEMP TABLE directory (kind varchar(16), objectid varchar(64), name varchar(64), extension varchar(32), home varchar(64), on_hq int, on_branch int);
INSERT INTO directory VALUES
	('user', 'u-adams', 'Alice Adams', '1001', 'loc-hq', 1, 1),
	('user', 'u-baker', 'Bob Baker', '1002', 'loc-hq', 2, NULL),
	('user', 'u-clark', 'Carol Clark', '1003', 'loc-hq', 4, 3),
	('user', 'u-dunn', 'Dan Dunn', '2001', 'loc-br', 1, 1),
	('user', 'u-evans', 'Erin Evans', '2002', 'loc-br', 1, NULL),
	('user', 'u-frost', 'Fay Frost', '2003', 'loc-br', NULL, 1),
	('contact', 'c-plumber', 'Plumbing Service', '8001', 'loc-hq', 1, 1),
	('contact', 'c-courier', 'Courier Desk', '8002', 'loc-hq', 1, NULL),
	('contact', 'c-lawyer', 'Legal Counsel', '8003', 'loc-hq', 5, 2),
	('contact', 'c-taxi', 'Taxi Rank', '8101', 'loc-br', 1, NULL),
	('contact', 'c-bakery', 'Corner Bakery', '8102', 'loc-br', NULL, 1),
	('list', 'dl-all-hq', 'All HQ Staff', '9001', 'loc-hq', 1, 1),
	('list', 'dl-sales', 'Sales Team', '9002', 'loc-hq', 1, NULL),
	('list', 'dl-managers', 'Managers', '9003', 'loc-hq', 3, 1),
	('list', 'dl-all-branch', 'All Branch Staff', '9101', 'loc-br', 1, 1),
	('list', 'dl-old-branch', 'Old Branch Team', '9102', 'loc-br', 1, NULL),
	('list', 'dl-shift', 'Branch Shift', '9103', 'loc-br', NULL, 1),
	('partition', 'pt-hq', 'HQ Partition', NULL, 'loc-hq', 1, 1),
	('partition', 'pt-lab', 'Lab Partition', NULL, 'loc-hq', 1, NULL),
	('partition', 'pt-exec', 'Executive Partition', NULL, 'loc-hq', 2, 1),
	('partition', 'pt-branch', 'Branch Partition', NULL, 'loc-br', 1, 1),
	('partition', 'pt-retired', 'Retired Partition', NULL, 'loc-br', 1, NULL),
	('partition', 'pt-store', 'Store Partition', NULL, 'loc-br', NULL, 1),
	('searchspace', 'ss-hq', 'HQ Search Space', NULL, 'loc-hq', 1, 1),
	('searchspace', 'ss-lab', 'Lab Search Space', NULL, 'loc-hq', 1, NULL),
	('searchspace', 'ss-exec', 'Executive Search Space', NULL, 'loc-hq', 4, 2),
	('searchspace', 'ss-branch', 'Branch Search Space', NULL, 'loc-br', 1, 1),
	('searchspace', 'ss-retired', 'Retired Search Space', NULL, 'loc-br', 1, NULL),
	('searchspace', 'ss-store', 'Store Search Space', NULL, 'loc-br', NULL, 1),
	('vpim', 'vp-legacy', 'Legacy Voicemail', '127.0.0.50', 'loc-hq', 0, 0),
	('vpim', 'vp-archive', 'Archive Voicemail', '127.0.0.51', 'loc-hq', 0, NULL),
	('vpim', 'vp-partner', 'Partner Voicemail', '127.0.0.52', 'loc-br', 0, NULL),
	('vpim', 'vp-store', 'Store Voicemail', '127.0.0.53', 'loc-br', NULL, 0);
CREATE TEMP VIEW held AS SELECT kind, objectid, name, extension, home,
	CASE WHEN :'server' = 'cuc-branch' THEN on_branch ELSE on_hq END AS objectversion FROM directory
	WHERE CASE WHEN :'server' = 'cuc-branch' THEN on_branch ELSE on_hq END IS NOT NULL;

INSERT INTO vw_globalsubscribersearch SELECT objectid, name, extension, home, 'dn-' || objectid FROM held WHERE kind = 'user';
INSERT INTO vw_feederuserobjects SELECT 'dn-' || objectid, objectversion FROM held WHERE kind = 'user';
INSERT INTO vw_contact SELECT objectid, name, extension, home, objectid FROM held WHERE kind = 'contact';
INSERT INTO vw_feedercontactobjects SELECT home, objectid, objectversion FROM held WHERE kind = 'contact';
INSERT INTO vw_distributionlist SELECT objectid, name, extension, home, objectid, 0 FROM held WHERE kind = 'list';
INSERT INTO vw_feederlistobjects SELECT home, objectid, objectversion FROM held WHERE kind = 'list';
INSERT INTO vw_distributionlistmember SELECT l.objectid, u.objectid FROM held l JOIN held u ON u.home = l.home WHERE l.kind = 'list' AND u.kind = 'user';
INSERT INTO vw_partition SELECT objectid, name, home FROM held WHERE kind = 'partition';
INSERT INTO vw_feederpartitionobjects SELECT home, name, objectversion FROM held WHERE kind = 'partition';
INSERT INTO vw_searchspace SELECT objectid, name, home FROM held WHERE kind = 'searchspace';
INSERT INTO vw_feedersearchspaceobjects SELECT home, name, objectversion FROM held WHERE kind = 'searchspace';
INSERT INTO vw_locationvpim SELECT objectid, home, name, extension FROM held WHERE kind = 'vpim';
INSERT INTO vw_location SELECT objectid FROM vw_locationvms UNION ALL SELECT objectid FROM vw_locationvpim;
