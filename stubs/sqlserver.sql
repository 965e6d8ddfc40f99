-- Stand-in for SQL Server, which can't run here: PostgreSQL takes its place. This gives the
-- database what HRORM's T-SQL needs of SQL Server: '+' between strings joins them, and table
-- names without a schema resolve to dbo, SQL Server's default schema.
CREATE OPERATOR dbo.+ (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);

DO $$
BEGIN
    EXECUTE format('ALTER DATABASE %I SET search_path = dbo, public', current_database());
END
$$;
