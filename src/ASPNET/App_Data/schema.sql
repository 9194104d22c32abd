-- The tables of the page for PostgreSQL, which stands in for SQL Server: schema dbo keeps dbo.TABLE as written.
create schema dbo;
create table dbo.POS_storedat (NO_STORE varchar(10) primary key, NM_STORE varchar(50) not null);
create table dbo.SYS_USERDAT (USER_ID varchar(20) primary key, USER_NAME varchar(50) not null, NO_STORE varchar(10), NO_STORE_HQ varchar(10));
create table dbo.SYS_USERMENU (USER_ID varchar(20), MENU_ID varchar(50), primary key (USER_ID, MENU_ID));
create table dbo.POS_POSTDOC (
  UID varchar(36) primary key,
  NO_STORE varchar(10),
  SUBJECT varchar(200),
  DESCRIPTIONHTML text,
  FILES text,
  MESGLEVEL varchar(1),
  MESGTIME integer,
  BEG_DATE varchar(8),
  END_DATE varchar(8),
  CREATE_ID varchar(50),
  CREATE_DT timestamp
);
