-- Stand-in for the server's directory database: one table for each view that the program queries, named as the
-- view, with the columns that its queries use. vw_locationvms.islocal and vw_locationvms.smtpdomain are the
-- stand-in's own: they mark the server's own location and hold its SMTP domain, which the login reads.
CREATE TABLE vw_locationvms (objectid varchar(64), displayname varchar(64), destinationtype int, hostaddress varchar(64),
	lastusnack bigint, lastusnreceived bigint, lastusnsent bigint, systemversion varchar(32), islocal smallint, smtpdomain varchar(64));
CREATE TABLE vw_location (objectid varchar(64));
CREATE TABLE vw_localnetwork (objectid varchar(64), displayname varchar(64), locationobjectid varchar(64), lastusn bigint, maxusn bigint,
	timeoflastsync timestamp, objectcount int, status smallint, warningmode smallint, directorysynchronizationrole int);
CREATE TABLE vw_vmsserver (ipaddress varchar(40), servername varchar(64), clusterstate int, haveprimarytoken smallint);
CREATE TABLE vw_vnmaplocationhttps (locationobjectid varchar(64), retryqueuesizecount int);
CREATE TABLE vw_locationvpim (objectid varchar(64), locationobjectid varchar(64), displayname varchar(64), ipaddress varchar(40));
CREATE TABLE vw_globalsubscribersearch (objectid varchar(64), displayname varchar(64), dtmfaccessid varchar(32), locationobjectid varchar(64), dignetobjectid varchar(64));
CREATE TABLE vw_feederuserobjects (dignetobjectid varchar(64), objectversion int);
CREATE TABLE vw_contact (objectid varchar(64), displayname varchar(64), dtmfaccessid varchar(32), locationobjectid varchar(64), alias varchar(64));
CREATE TABLE vw_feedercontactobjects (locationobjectid varchar(64), alias varchar(64), objectversion int);
CREATE TABLE vw_distributionlist (objectid varchar(64), displayname varchar(64), dtmfaccessid varchar(32), locationobjectid varchar(64), alias varchar(64), allowcontacts smallint);
CREATE TABLE vw_feederlistobjects (locationobjectid varchar(64), alias varchar(64), objectversion int);
CREATE TABLE vw_distributionlistmember (distributionlistobjectid varchar(64), memberobjectid varchar(64));
CREATE TABLE vw_partition (objectid varchar(64), name varchar(64), locationobjectid varchar(64));
CREATE TABLE vw_feederpartitionobjects (locationobjectid varchar(64), name varchar(64), objectversion int);
CREATE TABLE vw_searchspace (objectid varchar(64), name varchar(64), locationobjectid varchar(64));
CREATE TABLE vw_feedersearchspaceobjects (locationobjectid varchar(64), name varchar(64), objectversion int);
