/*
 * Runs HRORM's tree reads and its DeObject ending or deletion of a subtree against a live
 * PostgreSQL database, reached through the same config entry that the entity context uses. The
 * constructor empties every table and seeds the icons and the "ORG" structure. Each test then adds
 * rows through Obj, Link and Employee, calls HRORM, and reads the tables back as strings joined by
 * spaces. Because every test truncates shared tables, the assembly attribute turns off parallel
 * test runs.
 */
using Npgsql;
using SoldeVex.ZentaRa.Extended.HR.ORM.BusinessComponent.New;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.HR.DataContract.HR.OM;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs HRORM's jobs against the database that setup-db.sh creates. Each test empties the
    /// tables and puts in its own rows, valid today unless said otherwise.
    /// </summary>
    public class HRORMTests
    {
        /// <summary>
        /// These use the yyyyMMdd form the tables store, so together with Since and Max they
        /// compare as text in date order: "20200101" &lt; Today &lt; "99991231".
        /// </summary>
        static readonly string Today = DateTime.Today.ToString("yyyyMMdd");
        static readonly string Yesterday = DateTime.Today.AddDays(-1).ToString("yyyyMMdd");
        const string Since = "20200101", Max = "99991231";

        public HRORMTests()
        {
            // xUnit creates a new instance for each test, so this runs before every test and each
            // one starts from empty tables.
            Exec("TRUNCATE hr_md_orm_object, hr_md_orm_relationship, hr_md_orm_o_o, hr_md_orm_o_p, base_cust_parameter, hr_md_emp_md0001, hr_cust_orm_rel_structure_path, hr_cust_orm_object");
            // Each icon row holds class, link type and icon: units and positions get a default
            // with a blank type, and a position under a "002" link gets "head".
            foreach (var icon in new[] { new[] { "O", "", "unit" }, new[] { "P", "", "position" }, new[] { "P", "002", "head" } })
                Exec("INSERT INTO hr_cust_orm_object VALUES ($1, $2, $3)", icon);
            // These rows define the "ORG" structure, in landscape 100 only: unit to unit by 001,
            // unit to position by 002 and position to employee by 003, all in direction A.
            foreach (var step in new[] { new[] { "O", "001", "O" }, new[] { "O", "002", "P" }, new[] { "P", "003", "E" } })
                Exec("INSERT INTO hr_cust_orm_rel_structure_path VALUES ('100', 'ORG', $1, 'A', $2, $3)", step);
        }

        static readonly NpgsqlDataSource Db = NpgsqlDataSource.Create(ConfigurationManager.ConnectionStrings["ZentaRaEntities"].ConnectionString);

        /// <summary>
        /// The parameters have no names, so the values bind in order to $1, $2 and so on.
        /// </summary>
        static NpgsqlCommand Command(string sql, object[] values)
        {
            var cmd = Db.CreateCommand(sql);
            foreach (var value in values)
                cmd.Parameters.Add(new NpgsqlParameter { Value = value });
            return cmd;
        }

        static void Exec(string sql, params object[] values)
        {
            using (var cmd = Command(sql, values))
                cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Each row becomes its column values joined by spaces, such as "100 O0 99991231" for
        /// landscape, object and end date; a NULL column gives an empty string.
        /// </summary>
        static List<string> Rows(string sql, params object[] values)
        {
            var rows = new List<string>();
            using (var cmd = Command(sql, values))
            using (var reader = cmd.ExecuteReader())
                while (reader.Read())
                    rows.Add(string.Join(" ", Enumerable.Range(0, reader.FieldCount).Select(i => reader[i].ToString())));
            return rows;
        }

        /// <summary>
        /// Writes one period of an object and, except for class E, one attribute row in
        /// hr_md_orm_o_o or hr_md_orm_o_p, picked by lowercasing the class. That attribute row
        /// always spans Since to Max and is skipped on conflict, so a second period of O1 adds no
        /// second attribute row.
        /// </summary>
        static void Obj(string landscape, string id, string @class, string description, string start = Since, string end = Max)
        {
            Exec("INSERT INTO hr_md_orm_object (landscape, object, class, start_date, end_date, version, status, description) VALUES ($1, $2, $3, $4, $5, 1, 1, $6)", landscape, id, @class, start, end, description);
            if (@class != "E")
                Exec("INSERT INTO hr_md_orm_o_" + @class.ToLower() + " (landscape, object, start_date, end_date, version, status) VALUES ($1, $2, $3, $4, 1, 1) ON CONFLICT DO NOTHING", landscape, id, Since, Max);
        }

        // The "A" link from parent to child and its "B" link back.
        static void Link(string landscape, string parent, string parentClass, string relType, string child, string childClass, string start = Since, string end = Max)
        {
            const string sql = "INSERT INTO hr_md_orm_relationship (landscape, object, class, rel_dir, rel_type, rel_class, rel_object, seq, start_date, end_date, version, status) VALUES ($1, $2, $3, $4, $5, $6, $7, 0, $8, $9, 1, 1)";
            Exec(sql, landscape, parent, parentClass, "A", relType, childClass, child, start, end);
            // The B row swaps object and rel_object together with their classes; both rows get seq
            // 0, version 1 and status 1.
            Exec(sql, landscape, child, childClass, "B", relType, parentClass, parent, start, end);
        }

        static void Employee(string position, string id, string name, string start = Since)
        {
            Link("100", position, "P", "003", id, "E", start);
            Exec("INSERT INTO hr_md_emp_md0001 VALUES ('100', $1, $2, $3, $4)", id, Since, Max, name);
        }

        /// <summary>
        /// Selects landscape, object and end date from the four tables that the DeObject tests
        /// compare before and after a call.
        /// </summary>
        const string AllRows = "SELECT landscape, object, end_date FROM hr_md_orm_object UNION ALL SELECT landscape, object, end_date FROM hr_md_orm_relationship UNION ALL SELECT landscape, object, end_date FROM hr_md_orm_o_o UNION ALL SELECT landscape, object, end_date FROM hr_md_orm_o_p";

        static List<string> Nodes(IEnumerable<ObjectTree> nodes)
        {
            // Renders each node as "id | text | iconCls | is_head_position | is_vacant | leaf" and
            // sorts the results, so the order in which HRORM returns nodes does not matter.
            return nodes.Select(n => string.Join(" | ", n.id, n.text, n.iconCls, n.is_head_position, n.is_vacant, n.leaf)).OrderBy(s => s).ToList();
        }

        [Fact]
        public void DeObjectEndsUnitAndPositionBelowOnDelimitDateInTheirLandscape()
        {
            Obj("200", "O1", "O", "Sales");
            Obj("200", "P1", "P", "Clerk");
            Link("200", "O1", "O", "002", "P1", "P");

            var orm = new HRORM("200", "tester");
            new HRORM("100", "other");
            // A second instance, for landscape 100, already exists at the time of this call, and
            // the assertion still expects every row in 200.
            var result = orm.DeObject("O1", "O", "", "", Today, "0");

            Assert.True(result.success);
            // Six rows end today: the object rows of O1 and P1, their two attribute rows and the
            // two link rows between them.
            Assert.Equal(new[] { "200 " + Today + " 6" }, Rows("SELECT landscape, end_date, count(*) FROM (" + AllRows + ") t GROUP BY 1, 2"));
        }

        [Fact]
        public void DeObjectDeleteRemovesEveryPeriodOfTheSubtree()
        {
            Obj("100", "O0", "O", "Head Office");
            Obj("100", "O1", "O", "Old Sales", Since, "20231231");
            Obj("100", "O1", "O", "Sales", "20240101");
            Obj("100", "O2", "O", "Sales North");
            Obj("100", "P1", "P", "Clerk");
            Link("100", "O0", "O", "001", "O1", "O");
            Link("100", "O1", "O", "001", "O2", "O");
            Link("100", "O2", "O", "002", "P1", "P");

            // Action "1" deletes where "0" ends on the date: both periods of O1, then O2 and P1,
            // their attribute rows and every link that touches them are removed, including O0's
            // own A link to O1.
            var result = new HRORM("100", "tester").DeObject("O1", "O", "", "", Today, "1");

            Assert.True(result.success);
            Assert.Equal(new[] { "100 O0 " + Max, "100 O0 " + Max }, Rows(AllRows));
        }

        [Fact]
        public void DeObjectRefusesAndWritesNothingWhileAnEmployeeSitsInTheSubtree()
        {
            Obj("100", "O1", "O", "Sales");
            Obj("100", "P1", "P", "Clerk");
            Link("100", "O1", "O", "002", "P1", "P");
            Employee("P1", "E1", "Ann Lee");
            var before = Rows(AllRows);

            foreach (var (id, @class) in new[] { ("P1", "P"), ("O1", "O") })
            {
                var result = new HRORM("100", "tester").DeObject(id, @class, "", "", Today, "1");

                Assert.False(result.success);
                Assert.Equal("E", result.message.type);
                // data holds the employee links that block the call; here that is the single link
                // to E1.
                Assert.Equal("E1", Assert.Single((IEnumerable<hr_md_orm_relationship>)result.data).rel_object);
                Assert.Equal(before, Rows(AllRows));
            }
        }

        [Fact]
        public void DeObjectRollsBackTheSubtreeWhenAnObjectHasNoPeriodOnDelimitDate()
        {
            Obj("100", "O1", "O", "Sales");
            // P1 ends yesterday, so it has no period that covers today's delimit date.
            Obj("100", "P1", "P", "Clerk", Since, Yesterday);
            Link("100", "O1", "O", "002", "P1", "P");
            var before = Rows(AllRows);

            var result = new HRORM("100", "tester").DeObject("O1", "O", "", "", Today, "0");

            Assert.False(result.success);
            Assert.Equal("E", result.message.type);
            Assert.False(string.IsNullOrEmpty(result.message.text));
            Assert.Equal(before.OrderBy(s => s), Rows(AllRows).OrderBy(s => s));
        }

        [Fact]
        public void GetObjectTreeListsTodaysChildrenAndTheEmployeeOfAPosition()
        {
            Obj("100", "O1", "O", "Sales");
            Obj("100", "O2", "O", "Old North", Since, Yesterday);
            Obj("100", "O2", "O", "North", Today);
            Obj("100", "P1", "P", "Head");
            Link("100", "O1", "O", "001", "O2", "O");
            Link("100", "O1", "O", "002", "P1", "P");
            Employee("P1", "E1", "Ann Lee");
            var orm = new HRORM("100", "tester");

            // Only O2's period that covers today, "North", is listed; GetObjectTree leaves iconCls
            // empty, and the employee node is a leaf.
            Assert.Equal(new[] { "OO2 | O2 - North |  | False | False | False", "PP1 | P1 - Head |  | False | False | False" }, Nodes(orm.GetObjectTree("O1", "O", "ORG", "")));
            Assert.Equal(new[] { "EE1 | E1 - Ann Lee |  | False | False | True" }, Nodes(orm.GetObjectTree("P1", "P", "ORG", "")));
        }

        [Fact]
        public void GetObjectTreeByQueryListsChildrenWithIconsHeadsAndVacancies()
        {
            Obj("100", "O1", "O", "Sales");
            Obj("100", "O2", "O", "North");
            Obj("100", "P1", "P", "Head");
            Obj("100", "P2", "P", "Clerk");
            Link("100", "O1", "O", "001", "O2", "O");
            Link("100", "O1", "O", "002", "P1", "P");
            Link("100", "O1", "O", "003", "P2", "P");
            Employee("P1", "E1", "Ann Lee", Today);
            var orm = new HRORM("100", "tester");

            // E1 starts today, so P1 counts as filled and P2, which has no employee, as vacant. P1
            // under a "002" link gets "head"; P2's "003" link has no icon row of its own and gets
            // the blank-type "position".
            Assert.Equal(new[] { "OO2 | O2 - North | unit | False | False | False", "PP1 | P1 - Head | head | True | False | False", "PP2 | P2 - Clerk | position | True | True | False" }, Nodes(orm.GetObjectTreeByQuery("O1", "O", "ORG", "")));
            // Structure "O-O*A" returns only the unit child, and an empty object id returns the
            // root O1 with its bare description as text.
            Assert.Equal(new[] { "OO2 | O2 - North | unit | False | False | False" }, Nodes(orm.GetObjectTreeByQuery("O1", "O", "O-O*A", "")));
            Assert.Equal(new[] { "OO1 | Sales | unit | False | False | False" }, Nodes(orm.GetObjectTreeByQuery("", "O", "ORG", "")));
        }

        [Fact]
        public void GetRootListsOnlyUnitsWithNoParentUnitToday()
        {
            Obj("100", "O0", "O", "Head Office");
            Obj("100", "O1", "O", "Sales");
            Obj("100", "O2", "O", "Former Branch");
            Obj("100", "P1", "P", "Clerk");
            Link("100", "O0", "O", "001", "O1", "O");
            Link("100", "O0", "O", "001", "O2", "O", Since, Yesterday);
            Exec("INSERT INTO hr_cust_orm_object VALUES ('O', '002', 'head unit')");

            // O2's link to O0 ended yesterday, so O2 is a root again today; O1 still has a parent,
            // and P1 is not a unit. Roots show the blank-type "unit" icon, not the "head unit" row
            // added for type 002.
            Assert.Equal(new[] { "OO0 unit", "OO2 unit" }, new HRORM("100", "tester").GetRoot("").Select(n => n.id + " " + n.iconCls).OrderBy(s => s));
        }
    }
}
