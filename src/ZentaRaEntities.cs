/*
 * Maps the organisation tables to EF Core entities for HRORM's reads and writes. The context reads
 * its connection string from the config file, its ObjectContext base opens that string through
 * Npgsql, and OnModelCreating fixes the dbo schema and each table's composite key. Each entity
 * class is a plain row whose properties are named as its columns. start_date and end_date are
 * eight-character yyyyMMdd strings such as "20200101", so comparing them as text orders them by
 * date.
 */
using Microsoft.EntityFrameworkCore;
using System.Configuration;
using System.Data.Objects;

namespace SoldeVex.ZentaRa.Product.Core.DataComponent
{
    /// <summary>
    /// The data context over the organisation tables in schema dbo, on the connection string
    /// "ZentaRaEntities" of the application's config file. Each table's key is its natural
    /// composite key; start_date and end_date are part of it, so a period is changed by deleting
    /// the row and inserting a copy.
    /// </summary>
    public class ZentaRaEntities : ObjectContext
    {
        /// <summary>
        /// The "ZentaRaEntities" entry is looked up at construction, so a missing entry throws a
        /// NullReferenceException here, before any query runs; the base class keeps the string and
        /// passes it to UseNpgsql in OnConfiguring.
        /// </summary>
        public ZentaRaEntities()
            : base(ConfigurationManager.ConnectionStrings["ZentaRaEntities"].ConnectionString)
        {
        }

        /// <summary>
        /// By EF Core convention each set maps to the table of the same name in dbo, so this one is
        /// read from dbo.hr_md_orm_object; the tests write the same table names without a schema.
        /// </summary>
        public DbSet<hr_md_orm_object> hr_md_orm_object { get; set; }
        public DbSet<hr_md_orm_relationship> hr_md_orm_relationship { get; set; }
        public DbSet<hr_md_orm_o_o> hr_md_orm_o_o { get; set; }
        public DbSet<hr_md_orm_o_p> hr_md_orm_o_p { get; set; }
        public DbSet<base_cust_parameter> base_cust_parameter { get; set; }
        public DbSet<hr_md_emp_md0001> hr_md_emp_md0001 { get; set; }
        public DbSet<hr_cust_orm_rel_structure_path> hr_cust_orm_rel_structure_path { get; set; }
        public DbSet<hr_cust_orm_object> hr_cust_orm_object { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.HasDefaultSchema("dbo");
            // A unit or position may hold several rows for different periods, but only one for
            // each exact pair of start and end dates; class is part of the key, so the same object
            // id under two classes counts as two objects.
            modelBuilder.Entity<hr_md_orm_object>().HasKey(x => new { x.landscape, x.@object, x.@class, x.start_date, x.end_date });
            // Both ends and the direction are in the key, so the "A" row from parent to child and
            // its "B" row back never collide; seq lets the same pair be linked twice over one
            // period, and the tests always write 0.
            modelBuilder.Entity<hr_md_orm_relationship>().HasKey(x => new { x.landscape, x.@object, x.@class, x.rel_dir, x.rel_type, x.rel_class, x.rel_object, x.seq, x.start_date, x.end_date });
            // Neither attribute table has a class column: a unit's attributes are stored here and
            // a position's in hr_md_orm_o_p, with one row per object and period in each.
            modelBuilder.Entity<hr_md_orm_o_o>().HasKey(x => new { x.landscape, x.@object, x.start_date, x.end_date });
            modelBuilder.Entity<hr_md_orm_o_p>().HasKey(x => new { x.landscape, x.@object, x.start_date, x.end_date });
            // Parameters are keyed by name alone, with no landscape, so one value serves every
            // landscape.
            modelBuilder.Entity<base_cust_parameter>().HasKey(x => x.param);
            modelBuilder.Entity<hr_md_emp_md0001>().HasKey(x => new { x.landscape, x.emp_id, x.start_date, x.end_date });
            // A structure is the set of steps that share a landscape and a rel_structure_code;
            // each step is unique by class, direction, type and target class, so one class can
            // branch to several targets, as O does to O and to P in the tests.
            modelBuilder.Entity<hr_cust_orm_rel_structure_path>().HasKey(x => new { x.landscape, x.rel_structure_code, x.@class, x.rel_dir, x.rel_type, x.rel_class });
            // Icons are keyed without a landscape; a blank rel_type_to_parent is a valid key
            // value, and the tests store one such row per class next to the typed rows.
            modelBuilder.Entity<hr_cust_orm_object>().HasKey(x => new { x.@class, x.rel_type_to_parent });
        }
    }

    /// <summary>An object of the organisation (unit, position, ...) over one period.</summary>
    public class hr_md_orm_object
    {
        public string landscape { get; set; }
        public string @object { get; set; }
        public string @class { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
        /// <summary>
        /// version and status are non-nullable ints, so a row with NULL in either column cannot be
        /// read into this class; the tests write 1 to both.
        /// </summary>
        public int version { get; set; }
        public int status { get; set; }
        public string abbreviation { get; set; }
        public string description { get; set; }
        public string user_change { get; set; }
        public string last_change { get; set; }
    }

    /// <summary>A link from one object to another over one period.</summary>
    public class hr_md_orm_relationship
    {
        public string landscape { get; set; }
        public string @object { get; set; }
        public string @class { get; set; }
        public string rel_dir { get; set; }
        public string rel_type { get; set; }
        public string rel_class { get; set; }
        public string rel_object { get; set; }
        public int seq { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
        public int version { get; set; }
        public int status { get; set; }
        public string additional_key { get; set; }
        public string user_change { get; set; }
        public string last_change { get; set; }
    }

    /// <summary>The attributes of a unit over one period.</summary>
    public class hr_md_orm_o_o
    {
        public string landscape { get; set; }
        public string @object { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
        public int version { get; set; }
        public int status { get; set; }
        public string cost_center { get; set; }
        public string org_level { get; set; }
        public string location { get; set; }
        public string user_change { get; set; }
        public string last_change { get; set; }
        public string cost_element { get; set; }
        public string orm_type { get; set; }
        public string cost_center_display { get; set; }
        public string status_unit { get; set; }
        public string location_hr { get; set; }
        public string location_bus { get; set; }
        public string org_type { get; set; }
        public byte[] filedata_data { get; set; }
        public string filedata_name { get; set; }
        public string instance { get; set; }
        public string nosk { get; set; }
    }

    /// <summary>The attributes of a position over one period.</summary>
    public class hr_md_orm_o_p
    {
        public string landscape { get; set; }
        public string @object { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
        public int version { get; set; }
        public int status { get; set; }
        public string cost_center { get; set; }
        public string vacancy_status { get; set; }
        public string employee_type { get; set; }
        public string employee_subtype { get; set; }
        public string employee_area { get; set; }
        public string employee_office { get; set; }
        public string pay_type { get; set; }
        public string pay_class { get; set; }
        public string pay_grade { get; set; }
        public string pay_grade_end { get; set; }
        public string structuralgradestart { get; set; }
        public string structuralgradeend { get; set; }
        public string user_change { get; set; }
        public string last_change { get; set; }
        public string cost_element { get; set; }
        public string job_catalog { get; set; }
        public decimal? min_salary { get; set; }
        public decimal? p25 { get; set; }
        public decimal? monthly_salary { get; set; }
        public decimal? p75 { get; set; }
        public decimal? max_salary { get; set; }
        public string work_location { get; set; }
        public string cost_center_display { get; set; }
        public string source_of_fulfillment { get; set; }
        public string org_type { get; set; }
        public string add_supervisor_1 { get; set; }
        public string add_supervisor_2 { get; set; }
        public string add_supervisor_3 { get; set; }
        public string nosk { get; set; }
        public string applicant_type { get; set; }
        public string critical_position { get; set; }
    }

    /// <summary>A customising parameter and its value.</summary>
    public class base_cust_parameter
    {
        public string param { get; set; }
        public string val1 { get; set; }
    }

    /// <summary>An employee's master record over one period.</summary>
    public class hr_md_emp_md0001
    {
        public string landscape { get; set; }
        public string emp_id { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
        public string full_name { get; set; }
    }

    /// <summary>One step (class, direction, type, target class) of a tree structure.</summary>
    public class hr_cust_orm_rel_structure_path
    {
        public string landscape { get; set; }
        public string rel_structure_code { get; set; }
        public string @class { get; set; }
        public string rel_dir { get; set; }
        public string rel_type { get; set; }
        public string rel_class { get; set; }
    }

    /// <summary>The tree icon of an object class, by the type of its link to its parent.</summary>
    public class hr_cust_orm_object
    {
        public string @class { get; set; }
        public string rel_type_to_parent { get; set; }
        public string icon { get; set; }
    }
}
