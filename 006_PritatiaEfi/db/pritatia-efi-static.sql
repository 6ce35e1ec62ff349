-- Product database (pritatia-efi-static.db): the read-only device metadata the code reads.
-- DatabaseProvider builds the .db from this script beside it on first open.

-- Products, parameters and their value classes
create table tblProducts (id integer primary key, name text, description text, uri text);
create table tblParameters (id integer primary key, label text, description text, fullName text, toolTip text);
create table tblParameterGroups (id integer primary key, description text, parameterId integer);
create table tblScalarParameters (parameterId integer, unitId integer, limitId integer);
create table tblScalarLimits (id integer primary key, minDescription text, maxDescription text);
create table tblProductParameterLimitOverrides (productId integer, parameterId integer, minDescription text, maxDescription text);
create table tblScalarUnits (id integer primary key, description text, prefix text, suffix text, type integer, formatId integer);
create table luFormats (id integer primary key, format text);
create table luScalarTypes (id integer primary key, description text, defaultFormatId integer, position integer);
create table luUnits (id integer primary key, description text);
create table tblBooleanParameters (parameterId integer, booleanId integer);
create table tblBooleanUnits (id integer primary key, zero text, nonZero text);
create table tblEnumerationParameters (parameterId integer, enumId integer);
create table tblEnumerations (id integer primary key, source text);
create table tblUnifiedParameterEnumerations (parameterId integer, enumId integer);
create table tblParameterTables (parameterId integer, xAxisPId integer, yAxisPId integer, attributeFlags integer, xAxisChannelPId integer, yAxisChannelPId integer);
create table tblParameterDependencyTree (parameterId integer, dependencyId integer, value integer);
create table tblDefaultTableChannels (parameterId integer, defaultChannelId integer);
create table tblErrors (id integer primary key, description text);
create table luSensors (id integer primary key, description text, unitId integer, functionId integer);

-- Channels
create table tblChannels (id integer primary key, label text, description text, toolTip text, color text);
create table tblScalarChannels (channelId integer, unitId integer, limitId integer);
create table tblProductChannelLimitOverrides (productId integer, channelId integer, minDescription text, maxDescription text);
create table tblChannelFormats (channelId integer, formatId integer);
create table tblChannelStatuses (id integer primary key, is_fatal integer, description text, label text, status_level_id integer);
create table tblStatusLevels (id integer primary key, color text);

-- Default chart view collections and channel preferences (same columns as the user database)
create table tblChartViewCollections (id integer primary key autoincrement, name text, path text, chassis_uid text, created_timestamp integer,
    modified_timestamp integer, path_flags integer);
create table tblChartViewCollectionViews (id integer primary key autoincrement, collection_id integer, list_order integer, name text, chart_group integer, visibility integer);
create table tblChartViewChannels (view_id integer, channel_id integer, product_id integer, product_inst_uid text, list_order integer);
create table tblProductViewCollections (collection_id integer, product_id integer);
create table tblChannelPreferences (collection_id integer, product_id integer, product_inst_uid text, channel_id integer, auto_scale integer, axis_visible integer,
    axis_orientation integer, min real, max real, format text, units integer);
create table tblIndexedChannelPreferences (collection_id integer, product_id integer, product_inst_uid text, channel_id integer, datalog_index integer, label text,
    visible integer, color text, line_style integer, point_style integer, line_weight real, line_smoothing integer);

-- The clock channel every datalog carries (Sdk.Channels.HTL_CH_ID_RTC)
insert into luFormats (id, format) values (1, '0');
insert into tblScalarUnits (id, description, prefix, suffix, type, formatId) values (1, 'Milliseconds', '', 'ms', 0, 1);
insert into tblScalarLimits (id, minDescription, maxDescription) values (1, '0', '4294967295');
insert into tblChannels (id, label, description, toolTip, color) values (1, 'RTC', 'Real time clock', 'Time since start', '#FF000000');
insert into tblScalarChannels (channelId, unitId, limitId) values (1, 1, 1);

-- Scalar unit classes and units converted by the scalar service (ids are Sdk.ScalarTypes / Sdk.ScalarUnits)
insert into luFormats (id, format) values (2, 'F1');
insert into luFormats (id, format) values (3, 'F2');
insert into luScalarTypes (id, description, defaultFormatId, position) values (79, 'Pressure', 2, 1);
insert into luScalarTypes (id, description, defaultFormatId, position) values (255, 'Air/fuel ratio', 3, 2);
insert into tblScalarUnits (id, description, prefix, suffix, type, formatId) values (32, 'PSI', '', 'psi', 79, 2);
insert into tblScalarUnits (id, description, prefix, suffix, type, formatId) values (38, 'Kilopascal', '', 'kPa', 79, 2);
insert into tblScalarUnits (id, description, prefix, suffix, type, formatId) values (85, 'Inches of mercury', '', 'inHg', 79, 2);
insert into tblScalarUnits (id, description, prefix, suffix, type, formatId) values (89, 'Lambda', '', 'λ', 255, 3);
insert into tblScalarUnits (id, description, prefix, suffix, type, formatId) values (90, 'Gasoline AFR', '', ':1', 255, 2);
insert into tblScalarUnits (id, description, prefix, suffix, type, formatId) values (91, 'E85 AFR', '', ':1', 255, 2);
insert into tblScalarUnits (id, description, prefix, suffix, type, formatId) values (92, 'Methanol AFR', '', ':1', 255, 2);
insert into tblScalarUnits (id, description, prefix, suffix, type, formatId) values (93, 'Session AFR', '', ':1', 255, 2);

-- Default chart view collection of TerminatorX (Sdk.Products 11): the engine channels its datalogs carry
insert into tblChartViewCollections (id, name, path, created_timestamp, modified_timestamp, path_flags) values (1, 'Engine', '', 0, 0, 0);
insert into tblProductViewCollections (collection_id, product_id) values (1, 11);
insert into tblChartViewCollectionViews (id, collection_id, list_order, name, chart_group, visibility) values (1, 1, 0, 'Engine speed and load', 0, 0);
insert into tblChartViewCollectionViews (id, collection_id, list_order, name, chart_group, visibility) values (2, 1, 1, 'Temperatures', 1, 0);
insert into tblChartViewChannels (view_id, channel_id, product_id, product_inst_uid, list_order) values (1, 2, 11, null, 0);
insert into tblChartViewChannels (view_id, channel_id, product_id, product_inst_uid, list_order) values (1, 3, 11, null, 1);
insert into tblChartViewChannels (view_id, channel_id, product_id, product_inst_uid, list_order) values (2, 4, 11, null, 0);
