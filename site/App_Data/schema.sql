-- JALDERO database schema (T-SQL). Batches are separated by GO lines.

create table DatUser (
    id uniqueidentifier not null primary key,
    username nvarchar(50) not null,
    password nvarchar(50) not null,
    expire_date datetime null
)
GO
create table t_sys_login_log (
    id uniqueidentifier not null primary key,
    username nvarchar(50) null,
    ip nvarchar(50) null,
    message nvarchar(200) null,
    add_time datetime null
)
GO
create table t_sys_data_log (
    id uniqueidentifier not null primary key,
    user_id uniqueidentifier null,
    table_name nvarchar(128) null,
    key_value nvarchar(100) null,
    action nvarchar(50) null,
    content nvarchar(max) null,
    add_time datetime null
)
GO
create table t_sys_data_right (
    id uniqueidentifier not null primary key,
    user_id uniqueidentifier not null,
    function_id uniqueidentifier null,
    entity nvarchar(128) not null,
    condition nvarchar(1000) not null
)
GO
create table t_sys_function (
    function_id uniqueidentifier not null primary key,
    name nvarchar(100) not null
)
GO
create table t_sys_function_operation (
    id uniqueidentifier not null primary key,
    function_id uniqueidentifier not null,
    name nvarchar(50) not null,
    caption nvarchar(50) null,
    action nvarchar(200) null,
    iconcss nvarchar(50) null,
    place nvarchar(50) null,
    sort int null
)
GO
create table t_sys_user_function (
    id uniqueidentifier not null primary key,
    user_id uniqueidentifier not null,
    function_id uniqueidentifier not null,
    bar_items nvarchar(1000) null
)
GO
create view v_user_function_operation as
select uf.function_id, uf.user_id,
    string_agg(o.name, ',') within group (order by o.sort) as names,
    string_agg(isnull(o.caption, ''), ',') within group (order by o.sort) as captions,
    string_agg(isnull(o.action, ''), ',') within group (order by o.sort) as actions,
    string_agg(isnull(o.iconcss, ''), ',') within group (order by o.sort) as iconcss,
    string_agg(isnull(o.place, ''), ',') within group (order by o.sort) as places,
    isnull(uf.bar_items, '') as BarItems
from t_sys_user_function uf join t_sys_function_operation o on o.function_id = uf.function_id
group by uf.function_id, uf.user_id, uf.bar_items
GO
create table t_set_entity (
    id uniqueidentifier not null primary key,
    table_name nvarchar(128) not null,
    edit_self_script nvarchar(max) null,
    list_self_script nvarchar(max) null,
    query_html nvarchar(max) null,
    edit_page nvarchar(200) null,
    edit_page_width int null,
    edit_page_height int null
)
GO
create table t_set_datagrid (
    id uniqueidentifier not null primary key,
    function_id uniqueidentifier null,
    entity nvarchar(128) not null,
    name nvarchar(128) not null,
    caption nvarchar(100) null,
    width int null,
    sort int null,
    header nvarchar(100) null,
    column_type nvarchar(50) null,
    editor nvarchar(50) null,
    data_type nvarchar(50) null,
    data_formatter nvarchar(100) null,
    data_source_type nvarchar(20) null,
    data_source nvarchar(max) null,
    is_visiable char(1) null,
    is_allow_edit char(1) null,
    is_define_query char(1) null,
    is_between char(1) null,
    is_query char(1) null,
    is_output char(1) null,
    add_user uniqueidentifier null,
    add_time datetime null
)
GO
create table t_sys_custom_define_form (
    id uniqueidentifier not null primary key,
    code nvarchar(50) null,
    master_table nvarchar(128) not null,
    detail_json nvarchar(max) null,
    web_form_content nvarchar(max) null
)
GO
create table t_sys_datagrid_sql (
    id uniqueidentifier not null primary key,
    entity nvarchar(128) not null,
    code nvarchar(50) not null,
    select_sql nvarchar(max) not null
)
GO
create table QuerySolution (
    id uniqueidentifier not null primary key,
    add_user uniqueidentifier null,
    FunctionID uniqueidentifier null,
    IsDefault char(1) null,
    Condition nvarchar(1000) null
)
GO
create table t_sys_chart_report_setting (
    id uniqueidentifier not null primary key,
    code nvarchar(50) not null,
    data_source nvarchar(max) null
)
GO
create table t_sys_chart_report_parameter (
    id uniqueidentifier not null primary key,
    chart_id uniqueidentifier not null,
    name nvarchar(50) not null,
    caption nvarchar(50) null,
    defalut_value nvarchar(100) null
)
GO
create table t_data_base_dictionary (
    id uniqueidentifier not null primary key,
    code nvarchar(50) not null,
    name nvarchar(100) null
)
GO
create table t_data_base_dictionary_detail (
    id uniqueidentifier not null primary key,
    dictionary_id uniqueidentifier not null references t_data_base_dictionary (id),
    value nvarchar(100) null,
    sort int null
)
GO
create view v_data_base_dictionary_detail as
select d.id, h.code, d.value, d.sort
from t_data_base_dictionary_detail d join t_data_base_dictionary h on h.id = d.dictionary_id
GO
create table t_sys_files (
    id uniqueidentifier not null primary key,
    action_code nvarchar(50) null,
    function_id uniqueidentifier null,
    entity nvarchar(128) null,
    field nvarchar(128) null,
    name nvarchar(200) null,
    path nvarchar(500) null,
    ext nvarchar(20) null,
    size int null,
    add_user uniqueidentifier null,
    add_time datetime null,
    source_file_name nvarchar(200) null,
    table_key_value nvarchar(100) null
)
GO
create table t_sys_db_object_script (
    id uniqueidentifier not null primary key,
    name nvarchar(200) null,
    script nvarchar(max) null,
    add_user uniqueidentifier null,
    add_time datetime null
)
GO
create table Set_Script (
    id uniqueidentifier not null primary key,
    FunctionID uniqueidentifier null,
    EntityName nvarchar(128) null,
    FileName nvarchar(200) null,
    FilePath nvarchar(200) null,
    ScriptText nvarchar(max) null,
    add_user uniqueidentifier null,
    add_time datetime null
)
GO
create table t_sys_sequence (
    name nvarchar(200) not null primary key,
    current_value int not null
)
GO
create procedure sp_InitDataListTemplate @table_name nvarchar(128), @entity nvarchar(128)
as
delete from t_set_datagrid where entity = @entity;
insert into t_set_datagrid (id, entity, name, caption, width, sort, data_type, is_visiable, is_allow_edit, is_define_query, is_query, is_output, add_time)
select newid(), @entity, column_name, column_name, 100, ordinal_position, data_type, 'Y', 'Y', 'Y', 'N', 'Y', getdate()
from information_schema.columns where table_name = @table_name;
GO
-- seed: the administrator (password admin, stored as its MD5 hex)
insert into DatUser (id, username, password, expire_date) values ('6f9619ff-8b86-d011-b42d-00c04fc964ff', N'admin', N'21232f297a57a5a743894a0e4a801fc3', null)
GO
