-- The organisation tables that HRORM reads and writes, in schema dbo.
-- Dates are "yyyyMMdd" strings; each key is the table's natural composite key.
CREATE SCHEMA dbo;

CREATE TABLE dbo.hr_md_orm_object (
    landscape varchar(3) NOT NULL,
    object varchar(20) NOT NULL,
    class varchar(2) NOT NULL,
    start_date varchar(8) NOT NULL,
    end_date varchar(8) NOT NULL,
    version int NOT NULL,
    status int NOT NULL,
    abbreviation varchar(50),
    description varchar(200),
    user_change varchar(50),
    last_change varchar(50),
    PRIMARY KEY (landscape, object, class, start_date, end_date)
);

CREATE TABLE dbo.hr_md_orm_relationship (
    landscape varchar(3) NOT NULL,
    object varchar(20) NOT NULL,
    class varchar(2) NOT NULL,
    rel_dir varchar(1) NOT NULL,
    rel_type varchar(3) NOT NULL,
    rel_class varchar(2) NOT NULL,
    rel_object varchar(20) NOT NULL,
    seq int NOT NULL,
    start_date varchar(8) NOT NULL,
    end_date varchar(8) NOT NULL,
    version int NOT NULL,
    status int NOT NULL,
    additional_key varchar(50),
    user_change varchar(50),
    last_change varchar(50),
    PRIMARY KEY (landscape, object, class, rel_dir, rel_type, rel_class, rel_object, seq, start_date, end_date)
);

CREATE TABLE dbo.hr_md_orm_o_o (
    landscape varchar(3) NOT NULL,
    object varchar(20) NOT NULL,
    start_date varchar(8) NOT NULL,
    end_date varchar(8) NOT NULL,
    version int NOT NULL,
    status int NOT NULL,
    cost_center varchar(50),
    org_level varchar(50),
    location varchar(50),
    user_change varchar(50),
    last_change varchar(50),
    cost_element varchar(50),
    orm_type varchar(50),
    cost_center_display varchar(100),
    status_unit varchar(50),
    location_hr varchar(50),
    location_bus varchar(50),
    org_type varchar(50),
    filedata_data bytea,
    filedata_name varchar(200),
    instance varchar(50),
    nosk varchar(50),
    PRIMARY KEY (landscape, object, start_date, end_date)
);

CREATE TABLE dbo.hr_md_orm_o_p (
    landscape varchar(3) NOT NULL,
    object varchar(20) NOT NULL,
    start_date varchar(8) NOT NULL,
    end_date varchar(8) NOT NULL,
    version int NOT NULL,
    status int NOT NULL,
    cost_center varchar(50),
    vacancy_status varchar(50),
    employee_type varchar(50),
    employee_subtype varchar(50),
    employee_area varchar(50),
    employee_office varchar(50),
    pay_type varchar(50),
    pay_class varchar(50),
    pay_grade varchar(50),
    pay_grade_end varchar(50),
    structuralgradestart varchar(50),
    structuralgradeend varchar(50),
    user_change varchar(50),
    last_change varchar(50),
    cost_element varchar(50),
    job_catalog varchar(50),
    min_salary numeric(18, 2),
    p25 numeric(18, 2),
    monthly_salary numeric(18, 2),
    p75 numeric(18, 2),
    max_salary numeric(18, 2),
    work_location varchar(50),
    cost_center_display varchar(100),
    source_of_fulfillment varchar(50),
    org_type varchar(50),
    add_supervisor_1 varchar(20),
    add_supervisor_2 varchar(20),
    add_supervisor_3 varchar(20),
    nosk varchar(50),
    applicant_type varchar(50),
    critical_position varchar(50),
    PRIMARY KEY (landscape, object, start_date, end_date)
);

CREATE TABLE dbo.base_cust_parameter (
    param varchar(50) NOT NULL PRIMARY KEY,
    val1 varchar(200)
);

CREATE TABLE dbo.hr_md_emp_md0001 (
    landscape varchar(3) NOT NULL,
    emp_id varchar(20) NOT NULL,
    start_date varchar(8) NOT NULL,
    end_date varchar(8) NOT NULL,
    full_name varchar(200),
    PRIMARY KEY (landscape, emp_id, start_date, end_date)
);

CREATE TABLE dbo.hr_cust_orm_rel_structure_path (
    landscape varchar(3) NOT NULL,
    rel_structure_code varchar(20) NOT NULL,
    class varchar(2) NOT NULL,
    rel_dir varchar(1) NOT NULL,
    rel_type varchar(3) NOT NULL,
    rel_class varchar(2) NOT NULL,
    PRIMARY KEY (landscape, rel_structure_code, class, rel_dir, rel_type, rel_class)
);

CREATE TABLE dbo.hr_cust_orm_object (
    class varchar(2) NOT NULL,
    rel_type_to_parent varchar(3) NOT NULL,
    icon varchar(100),
    PRIMARY KEY (class, rel_type_to_parent)
);
