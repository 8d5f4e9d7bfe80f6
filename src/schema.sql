-- 打印模板表 (PostgreSQL)
-- CommandData, CellData, ColData: CR LF separated records of '|' fields

create table Tb_System_UseRep
(
    UseRepID bigserial primary key,
    CommID integer not null,
    RepType varchar(50) not null,
    RepEtCell varchar(100) not null,
    CommandData text,
    CellData text,
    ColData text,
    UseCommandData text,
    UseCellData text,
    UseColData text,
    IsDelete integer not null default 0
);

create table Tb_System_Report
(
    RepID serial primary key,
    RepType varchar(50) not null,
    RepEtCell varchar(100) not null,
    CommandData text,
    CellData text,
    ColData text,
    IsPublic integer not null default 0
);
