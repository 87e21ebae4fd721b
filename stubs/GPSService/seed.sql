-- Seed data of the stand-in for the customer's web services (stubs/GPSService).
create table template_1006 (DOC_ID integer primary key, CARERSSurname text, CARERSFirstName text, CARERSPOVA text,
	CARERSOnlineID text, CARERSFormerResident integer, CARERSPhone text);
insert into template_1006 values
	(1, 'Smith', 'Ann', 'P1', '1001', 0, '07700 900001'),
	(2, 'Jones', 'Bob', 'P2', '1002', 0, '07700 900002'),
	(3, 'Brown', 'Carol', 'P3', '1003', 0, '07700 900003'),
	(4, 'Taylor', 'David', 'P4', '1004', 1, '07700 900004'),
	(5, 'Wilson', 'Emma', 'P5', '', 0, '07700 900005');

-- Areas: each employee's area.
create table TEMPLATE_20119 (CarerAreasRefId integer, CarerAreasDescription text);
insert into TEMPLATE_20119 values (1, 'North'), (2, 'North'), (4, 'North'), (3, 'South'), (5, 'South');

-- Work groups, and their members.
create table TEMPLATE_30002 (DOC_ID integer primary key, GroupDescDescription text);
insert into TEMPLATE_30002 values (1, 'Carers'), (2, 'Nurses');
create table TEMPLATE_50000 (GroupMemberNameRef integer, GroupMemberRefId integer);
insert into TEMPLATE_50000 values (1, 1), (3, 1), (2, 2), (5, 2);

create table visitors (VisitorID integer primary key, Surname text, FirstName text, Address1 text, Address2 text,
	Address3 text, Address4 text, Address5 text, Phone text, Email text, EmpID integer, Organisation text, HS text);
insert into visitors values
	(1, 'Green', 'Fiona', '12 High Street', 'Hull', 'East Yorkshire', '', 'HU1 1AA', '01482 000001', 'fiona@example.com', 1, 'Acme Supplies', '1'),
	(2, 'Black', 'George', '3 Low Road', 'Beverley', '', '', 'HU17 0AA', '01482 000002', 'george@example.com', 2, '', '0');

create table clockings (ID integer primary key, WandTime text, WandID text, ButtonID text, Direction text, ClientID text,
	Latitude text, Longitude text, GeoTime text, AppID text, Project text);

create table visitor_clockings (ID integer primary key, Time text, VisitorID text, Term text, Direction text, EmpID text,
	Latitude text, Longitude text, GeoTime text, HS text, Project text);

-- Tablet setups of the registration service; Server 'local' answers this replacement's own address.
create table tablet_setups (CustomerID text primary key, Server text, Project text, Timeout text, Method text, Name text,
	Colour text, Image text, PIN text, InColour text, OutColour text, FrontImage text, FrontText text, Client text,
	ClockingMethod text, BreakButtons text, VisitorButtons text, Sound text, DirectionCheck text);
insert into tablet_setups values
	('1001', 'local', '1', '300', '2', 'Example Care Ltd', '#A5D6A7', '', '1234', '#2E7D32', '#C62828', '',
	 'Welcome to Example Care', '7', 'Dropdown With PIN', '1', '1', '1', '1');
