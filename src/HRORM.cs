/*
 * Reads, end-dates and deletes organisational objects and the relationships that link them, and
 * builds tree nodes for browsing that structure. DeObject walks the subtree below an object
 * through direction "A" relationships, refuses to change anything if an employee link ("E") is
 * found, and otherwise ends or removes every collected object inside one transaction.
 * GetObjectChild is the recursive step of that walk and reports through the ref parameters it
 * shares with DeObject. GetObjectTree and GetObjectTreeByQuery return the child nodes of one
 * object as seen today, the first through Entity Framework and the second through SQL; GetRoot
 * returns the top-level units and is used by GetObjectTreeByQuery when no object is given.
 */
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.HR.DataContract.HR;
using SoldeVex.ZentaRa.Product.HR.DataContract.HR.OM;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Objects;
using System.Linq;

namespace SoldeVex.ZentaRa.Extended.HR.ORM.BusinessComponent.New
{
    /// <summary>
    /// Each public method creates its own entity context or SQL connection, so the only state
    /// shared between calls is the landscape and user id given to the constructor.
    /// </summary>
    public class HRORM
    {
        /// <summary>
        /// Each instance keeps the values its constructor was given. Queries in DeObject use
        /// _landscape, while the tree methods use "100" directly.
        /// </summary>
        public string _landscape { get; set; }
        public string _userId { get; set; }
        /// <summary>
        /// Both values are stored as given, with no check for null or empty.
        /// </summary>
        public HRORM(string landscape, string userId)
        {
            _landscape = landscape;
            _userId = userId;
        }
        /// <summary>
        /// Collects ObjectID and every object below it, then changes them all inside one
        /// transaction: _Action "0" ends each record valid on DelimitDate at DelimitDate, and
        /// _Action "1" deletes every record of each object. Any other _Action value collects the
        /// tree and commits an empty transaction. Success means Result.success true. A found
        /// employee link or a database error gives false with Message.type "E", and on an employee
        /// link Result.data holds the offending relationship rows.
        /// </summary>
        public SolreraResult DeObject(string ObjectID, string ObjectClass, string StartDate, string EndDate, string DelimitDate, string _Action)
        {
            SolreraResult Result = new SolreraResult();
            MessageResult Message = new MessageResult();
            ZentaRaEntities ent = new ZentaRaEntities();
            List<Dictionary<string, string>> ListResult = new List<Dictionary<string, string>>();
            // Each entry is a one-pair dictionary of object id to class, starting with the object
            // itself, so the root is processed with its descendants.
            ListResult.Add(new Dictionary<string, string> { { ObjectID, ObjectClass } });
            Message.type = "S";
            Result.success = true;
            // Only outgoing direction "A" relationships are followed, in this landscape, whatever
            // their dates.
            var Child = ent.hr_md_orm_relationship.Where(a => a.@class == ObjectClass && a.@object == ObjectID && a.rel_dir == "A" && a.landscape == _landscape).ToList();
            // With a delimit date, relationships that ended before it are dropped. Dates are
            // strings compared as strings, so this only orders correctly while every value has the
            // same fixed-width layout as the converter's output.
            if (!string.IsNullOrEmpty(DelimitDate))
                Child = Child.Where(a => a.end_date.CompareTo(DelimitDate) >= 0).ToList();
            foreach (hr_md_orm_relationship item in Child)
            {
                // A direct employee link under the starting object stops the whole operation
                // before anything is written.
                var E = Child.Where(a => a.rel_class == "E");
                if (E.Count() > 0)
                {
                    Result.success = false;
                    Message.type = "E";
                    Result.message = Message;
                    Result.data = E;
                    return Result;
                }
                else
                {
                    // Appends these children, and recursively their children, to ListResult.
                    // If a deeper employee is found, Result.success turns false and the method
                    // returns at once.
                    GetObjectChild(ent, Child, StartDate, EndDate, DelimitDate, ref ListResult, ref Result);
                    if (!Result.success)
                        return Result;
                }
            }
            // GetObjectChild returns early on any employee below, so this only counts the starting
            // pair; when ObjectClass itself is "E" nothing is changed and Result still reports
            // success.
            int Checkemployee = ListResult.Where(a => a.Values.Contains("E")).Count();
            if (Checkemployee == 0)
            {
                // The connection is opened by hand and the transaction started on it, so every
                // SaveChanges call below runs inside it and one failure rolls back all the deletes
                // and inserts made before it.
                ent.Connection.Open();
                using (var dbTran = ent.Connection.BeginTransaction(IsolationLevel.ReadCommitted))
                {
                    try
                    {
                        foreach (var Pair in ListResult)
                        {
                            // Each dictionary holds exactly one pair, so its first entry is the
                            // object and its class.
                            string ObjId = Pair.FirstOrDefault().Key;
                            string ClassId = Pair.FirstOrDefault().Value;
                            if(_Action == "0" )
                            {
                                // The period of the object that covers DelimitDate is looked up;
                                // if there is none, O is null, the next line throws and the catch
                                // rolls everything back.
                                var O = ent.hr_md_orm_object.Where(a => a.@object == ObjId && a.@class == ClassId && a.start_date.CompareTo(DelimitDate) <= 0 && a.end_date.CompareTo(DelimitDate) >= 0 && a.landscape == _landscape).FirstOrDefault();
                                var SD = O.start_date;
                                var OB = O.@object;
                                var C = O.@class;
                                var A = O.abbreviation;
                                var Des = O.description;
                                var V = O.version;
                                var ST = O.status;
                                var UC = O.user_change;
                                var LC = O.last_change;
                                // The row is removed and a copy with end_date DelimitDate is added
                                // in its place. For example, a period from "20200101" to
                                // "20251231" delimited at "20240630" becomes "20200101" to
                                // "20240630".
                                ent.DeleteObject(O);
                                ent.SaveChanges();

                                // The copy keeps the landscape that the row was read from.
                                hr_md_orm_object Ob = new hr_md_orm_object();
                                Ob.landscape = _landscape;
                                Ob.start_date = SD;
                                Ob.end_date = DelimitDate;
                                Ob.@object = OB;
                                Ob.@class = C;
                                Ob.version = V;
                                Ob.status = ST;
                                Ob.abbreviation = A;
                                Ob.description = Des;
                                Ob.user_change = UC;
                                Ob.last_change = LC;
                                ent.hr_md_orm_object.AddObject(Ob);
                                ent.SaveChanges();
                               

                                // Rel holds the relationships going out from this object and Rel1
                                // those pointing at it, both valid on DelimitDate. A link between
                                // two objects in the list is found again when its other end is
                                // processed, but the copy still covers DelimitDate, so it is just
                                // replaced by an identical row.
                                var Rel = ent.hr_md_orm_relationship.Where(x => x.landscape == _landscape && x.start_date.CompareTo(DelimitDate) <= 0 && x.end_date.CompareTo(DelimitDate) >= 0 && x.@object == ObjId && x.@class == ClassId).ToList();
                                var Rel1 = ent.hr_md_orm_relationship.Where(x => x.landscape == _landscape && x.start_date.CompareTo(DelimitDate) <= 0 && x.end_date.CompareTo(DelimitDate) >= 0 && x.rel_object == ObjId && x.rel_class == ClassId).ToList();
                                // Every field of the old relationship is kept except end_date,
                                // which becomes DelimitDate.
                                foreach (var r in Rel)
                                {
                                    var SD1 = r.start_date;
                                    var OB1 = r.@object;
                                    var C1 = r.@class;
                                    var RD = r.rel_dir;
                                    var RT = r.rel_type;
                                    var S = r.seq;
                                    var RC = r.rel_class;
                                    var RO = r.rel_object;
                                    var V1 = r.version;
                                    var ST1 = r.status;
                                    var AK = r.additional_key;
                                    var UC1 = r.user_change;
                                    var LC1 = r.last_change;
                                    ent.DeleteObject(r);
                                    ent.SaveChanges();

                                    hr_md_orm_relationship Ob1 = new hr_md_orm_relationship();
                                    Ob1.landscape = _landscape;
                                    Ob1.start_date = SD1;
                                    Ob1.end_date = DelimitDate;
                                    Ob1.@object = OB1;
                                    Ob1.@class = C1;
                                    Ob1.rel_dir = RD;
                                    Ob1.rel_type = RT;
                                    Ob1.seq = S;
                                    Ob1.rel_class = RC;
                                    Ob1.rel_object = RO;
                                    Ob1.version = V1;
                                    Ob1.status = ST1;
                                    Ob1.additional_key = AK;
                                    Ob1.user_change = UC1;
                                    Ob1.last_change = LC1;
                                    ent.hr_md_orm_relationship.AddObject(Ob1);
                                    ent.SaveChanges();
                                }

                                // Incoming relationships are ended the same way, so links from
                                // objects outside the subtree also end at DelimitDate.
                                foreach (var r in Rel1)
                                {
                                    var SD1 = r.start_date;
                                    var OB1 = r.@object;
                                    var C1 = r.@class;
                                    var RD = r.rel_dir;
                                    var RT = r.rel_type;
                                    var S = r.seq;
                                    var RC = r.rel_class;
                                    var RO = r.rel_object;
                                    var V1 = r.version;
                                    var ST1 = r.status;
                                    var AK = r.additional_key;
                                    var UC1 = r.user_change;
                                    var LC1 = r.last_change;
                                    ent.DeleteObject(r);
                                    ent.SaveChanges();

                                    hr_md_orm_relationship Ob1 = new hr_md_orm_relationship();
                                    Ob1.landscape = _landscape;
                                    Ob1.start_date = SD1;
                                    Ob1.end_date = DelimitDate;
                                    Ob1.@object = OB1;
                                    Ob1.@class = C1;
                                    Ob1.rel_dir = RD;
                                    Ob1.rel_type = RT;
                                    Ob1.seq = S;
                                    Ob1.rel_class = RC;
                                    Ob1.rel_object = RO;
                                    Ob1.version = V1;
                                    Ob1.status = ST1;
                                    Ob1.additional_key = AK;
                                    Ob1.user_change = UC1;
                                    Ob1.last_change = LC1;
                                    ent.hr_md_orm_relationship.AddObject(Ob1);
                                    ent.SaveChanges();
                                }
                                // Units ("O") and positions ("P") have an extra attribute table
                                // that is ended with the object; other classes have only object
                                // and relationship rows.
                                if (ClassId == "O")
                                {
                                    // This record is deleted and re-inserted with its landscape
                                    // unchanged and end_date DelimitDate, as the object and
                                    // relationship rows are.
                                    var OO = ent.hr_md_orm_o_o.Where(x => x.@object == ObjId && x.start_date.CompareTo(DelimitDate) <= 0 && x.end_date.CompareTo(DelimitDate) >= 0 && x.landscape == _landscape).FirstOrDefault();
                                    // A null OO throws here and rolls back the whole transaction.
                                    var Land = OO.landscape; 
                                    var SD2 = OO.start_date; 
                                    var OB2 = OO.@object;
                                    var V2 = OO.version; 
                                    var ST2 = OO.status; 
                                    var CC2 = OO.cost_center; 
                                    var OL = OO.org_level; 
                                    var L = OO.location; 
                                    var UC2 = OO.user_change; 
                                    var LC2 = OO.last_change; 
                                    var CE = OO.cost_element; 
                                    var OT = OO.orm_type; 
                                    var CCD = OO.cost_center_display; 
                                    var SU = OO.status_unit; 
                                    var LH = OO.location_hr; 
                                    var LB = OO.location_bus; 
                                    var OT1 = OO.org_type;
                                    var FD = OO.filedata_data;
                                    var FN = OO.filedata_name; 
                                    var I = OO.instance; 
                                    var NS = OO.nosk;

                                    ent.DeleteObject(OO);
                                    ent.SaveChanges();

                                    hr_md_orm_o_o OC = new hr_md_orm_o_o();
                                    OC.landscape = Land;
                                    OC.start_date = SD2;
                                    OC.end_date = DelimitDate;
                                    OC.@object = OB2;
                                    OC.version = V2;
                                    OC.status = ST2;
                                    OC.cost_center = CC2;
                                    OC.org_level = OL;
                                    OC.location = L;
                                    OC.user_change = UC2;
                                    OC.last_change = LC2;
                                    OC.cost_element = CE;
                                    OC.orm_type = OT;
                                    OC.cost_center_display = CCD;
                                    OC.status_unit = SU;
                                    OC.location_hr = LH;
                                    OC.location_bus = LB;
                                    OC.org_type = OT1;
                                    OC.filedata_data = FD;
                                    OC.filedata_name = FN;
                                    OC.instance = I;
                                    OC.nosk = NS;
                                    ent.hr_md_orm_o_o.AddObject(OC);
                                    ent.SaveChanges();
                                }
                                else if (ClassId == "P")
                                {
                                    // As with units, the position attributes are re-inserted with
                                    // their original landscape and end_date DelimitDate. A null OP
                                    // throws and rolls back.
                                    var OP = ent.hr_md_orm_o_p.Where(x => x.@object == ObjId && x.start_date.CompareTo(DelimitDate) <= 0 && x.end_date.CompareTo(DelimitDate) >= 0 && x.landscape == _landscape).FirstOrDefault();
                                    var Land1 = OP.landscape; 
                                    var SD3 = OP.start_date; 
                                    var CC3 = OP.cost_center;
                                    var OB3 = OP.@object;
                                    var V3 = OP.version; 
                                    var ST3 = OP.status; 
                                    var VS = OP.vacancy_status; 
                                    var ET = OP.employee_type; 
                                    var EST = OP.employee_subtype; 
                                    var EA = OP.employee_area; 
                                    var EO = OP.employee_office; 
                                    var PT = OP.pay_type; 
                                    var PC = OP.pay_class; 
                                    var PG = OP.pay_grade; 
                                    var PGE = OP.pay_grade_end; 
                                    var SG = OP.structuralgradestart; 
                                    var SGE = OP.structuralgradeend; 
                                    var UC3 = OP.user_change; 
                                    var LC3 = OP.last_change; 
                                    var CE1 = OP.cost_element; 
                                    var JC = OP.job_catalog; 
                                    var MS = OP.min_salary; 
                                    var P25 = OP.p25; 
                                    var MS1 = OP.monthly_salary; 
                                    var P75 = OP.p75; 
                                    var MS2 = OP.max_salary; 
                                    var WL = OP.work_location; 
                                    var CCD1 = OP.cost_center_display; 
                                    var SOF = OP.source_of_fulfillment; 
                                    var OT2 = OP.org_type; 
                                    var AS1 = OP.add_supervisor_1; 
                                    var AS2 = OP.add_supervisor_2; 
                                    var AS3 = OP.add_supervisor_3; 
                                    var NS1 = OP.nosk; 
                                    var AT = OP.applicant_type; 
                                    var CP = OP.critical_position; 

                                    ent.DeleteObject(OP);
                                    ent.SaveChanges();

                                    hr_md_orm_o_p OC1 = new hr_md_orm_o_p();
                                    OC1.landscape = Land1;
                                    OC1.start_date = SD3;
                                    OC1.end_date = DelimitDate;
                                    OC1.cost_center = CC3;
                                    OC1.@object = OB3;
                                    OC1.version = V3;
                                    OC1.status = ST3;
                                    OC1.vacancy_status = VS;
                                    OC1.employee_type = ET;
                                    OC1.employee_subtype = EST;
                                    OC1.employee_area = EA;
                                    OC1.employee_office = EO;
                                    OC1.pay_type = PT;
                                    OC1.pay_class = PC;
                                    OC1.pay_grade = PG;
                                    OC1.pay_grade_end = PGE;
                                    OC1.structuralgradestart = SG;
                                    OC1.structuralgradeend = SGE;
                                    OC1.user_change = UC3;
                                    OC1.last_change = LC3;
                                    OC1.cost_element = CE1;
                                    OC1.job_catalog = JC;
                                    OC1.min_salary = MS;
                                    OC1.p25 = P25;
                                    OC1.monthly_salary = MS1;
                                    OC1.p75 = P75;
                                    OC1.max_salary = MS2;
                                    OC1.work_location = WL;
                                    OC1.cost_center_display = CCD1;
                                    OC1.source_of_fulfillment = SOF;
                                    OC1.org_type = OT2;
                                    OC1.add_supervisor_1 = AS1;
                                    OC1.add_supervisor_2 = AS2;
                                    OC1.add_supervisor_3 = AS3;
                                    OC1.nosk = NS1;
                                    OC1.applicant_type = AT;
                                    OC1.critical_position = CP;
                                    ent.hr_md_orm_o_p.AddObject(OC1);
                                    ent.SaveChanges();
                                }
                            }
                            else if(_Action == "1")
                            {
                                // Deletion ignores dates and removes every period of the object in
                                // this landscape.
                                var Ob = ent.hr_md_orm_object.Where(a => a.@object == ObjId && a.@class == ClassId && a.landscape == _landscape).ToList();
                                foreach (var oo in Ob)
                                {
                                    ent.DeleteObject(oo);
                                    ent.SaveChanges();
                                }

                                // Relationships in either direction are removed, so no row is left
                                // pointing at the deleted object.
                                var Rel = ent.hr_md_orm_relationship.Where(x => (x.@object == ObjId && x.@class == ClassId) || (x.rel_object == ObjId && x.rel_class == ClassId)).Where(x=>x.landscape == _landscape).ToList();
                                foreach (var r in Rel)
                                {
                                    ent.DeleteObject(r);
                                    ent.SaveChanges();
                                }

                                // The class attribute rows are removed for all periods, as with
                                // the object rows.
                                if (ClassId == "O")
                                {
                                    var OO = ent.hr_md_orm_o_o.Where(x => x.@object == ObjId && x.landscape == _landscape).ToList();
                                    foreach (var oo in OO)
                                    {
                                        ent.DeleteObject(oo);
                                        ent.SaveChanges();
                                    }
                                }    else if (ClassId == "P")
                                {
                                    var OP = ent.hr_md_orm_o_p.Where(x => x.@object == ObjId && x.landscape == _landscape).ToList();
                                    foreach (var oo in OP)
                                    {
                                        ent.DeleteObject(oo);
                                        ent.SaveChanges();
                                    }
                                }
                            }
                        }
                        // The commit is reached only when every object in the list has been
                        // processed without an exception.
                        dbTran.Commit();
                    }
                    catch (Exception Ex)
                    {
                        dbTran.Rollback();
                        Message.type = "E";
                        // The message is taken from the deepest of up to two nested inner
                        // exceptions. For example, an update exception wrapping a command
                        // exception wrapping a SQL error reports the SQL error text.
                        Message.text = Ex.InnerException == null ? Ex.Message : Ex.InnerException.InnerException == null ? Ex.InnerException.Message : Ex.InnerException.InnerException.Message;
                        Result.success = false;
                        Result.message = Message;
                    }
                    finally
                    {
                        // The connection is closed whether the transaction committed or rolled
                        // back.
                        if (ent.Connection.State == ConnectionState.Open)
                            ent.Connection.Close();
                    }
                }
            }
            // A successful run returns with Result.message not set.
            return Result;
        }
        /// <summary>
        /// Depth-first step of DeObject's walk: each child is appended, then its own direction "A"
        /// children are searched before the next sibling. Both ref parameters belong to the caller,
        /// who must check Result.success after each call.
        /// </summary>
        private void GetObjectChild(ZentaRaEntities ent, List<hr_md_orm_relationship> ListObject, string StartDate, string EndDate, string DelimitDate, ref List<Dictionary<string, string>> ListResult, ref SolreraResult Result)
        {
            // The error goes into a separate MessageResult that only reaches the caller through
            // Result.message.
            MessageResult message = new MessageResult();
            try
            {
                foreach (var Items in ListObject)
                {
                    // The child is added before its subtree, so ListResult keeps
                    // parent-before-child order.
                    ListResult.Add(new Dictionary<string, string> { { Items.rel_object, Items.rel_class } });
                    var Child = ent.hr_md_orm_relationship.Where(a => a.@class == Items.rel_class && a.@object == Items.rel_object && a.rel_dir == "A" && a.landscape == _landscape).ToList();
                    // The delimit-date filter runs after this count check, so it may leave an
                    // empty list; the recursive call then adds nothing.
                    if (Child.Count() > 0)
                    {
                        if (!string.IsNullOrEmpty(DelimitDate))
                            Child = Child.Where(a => a.end_date.CompareTo(DelimitDate) >= 0).ToList();
                        // An employee among the grandchildren stops the walk; nodes already added
                        // stay in ListResult but DeObject returns without using them.
                        var E = Child.Where(a => a.rel_class == "E");
                        if (E.Count() > 0)
                        {
                            Result.success = false;
                            message.type = "E";
                            Result.message = message;
                            Result.data = E;
                            return;
                        }
                        else
                        {
                            // Recursion goes as deep as the direction "A" links go.
                            GetObjectChild(ent, Child, StartDate, EndDate, DelimitDate, ref ListResult, ref Result);
                            if (!Result.success)
                                return;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // A database error here is reported the same way as an employee link, so DeObject
                // returns this Result unchanged.
                Result.success = false;
                message.type = "E";
                message.text = Ex.InnerException == null ? Ex.Message : Ex.InnerException.InnerException == null ? Ex.InnerException.Message : Ex.InnerException.InnerException.Message;
                Result.message = message;
            }
        }
        public List<ObjectTree> GetObjectTree(string @object, string @class, string rel_structure_code, string keyDate)
        {
            List<ObjectTree> ListResult = new List<ObjectTree>();
            ZentaRaEntities ent = new ZentaRaEntities();
            // now8 is today as a date string and now is that same date parsed back to a DateTime
            // at midnight.
            string now8 = Converter.DatetimeToDateStrDB8(DateTime.Today);
            DateTime now = Converter.DateStrDB8ToDatetime(now8);
            try
            {
                // The path entries for the structure code name which combinations of class,
                // direction, type and related class count as children.
                var RelStr = ent.hr_cust_orm_rel_structure_path.Where(x => x.rel_structure_code == rel_structure_code && x.landscape =="100").ToList();
                // Each path entry is paired with every relationship, and only those leaving
                // @object valid today that match an entry in all four fields are kept.
                var ListRelStr = RelStr.SelectMany(z => ent.hr_md_orm_relationship, (z, x) => new { x, z }).Where(a => a.x.landscape == "100" && a.x.@object == @object && a.x.@class == a.z.@class && a.x.rel_dir == a.z.rel_dir && a.x.rel_type == a.z.rel_type && a.x.rel_class == a.z.rel_class && a.x.start_date.CompareTo(now8) <= 0 && a.x.end_date.CompareTo(now8) >= 0).Select(a => a.x).ToList();
                var ListChild = RelStr.SelectMany(z => ent.hr_cust_orm_object, (z, x) => new { x, z }).Where(a => a.x.@class == a.z.@class || a.x.@class == a.z.rel_class).Select(a => a.x).ToList().Distinct().ToList();
                foreach (var Items in ListRelStr)
                {
                    ObjectTree result = null;
                    // The switch is on the requested parent's class, not on each relationship's
                    // class, so every matched link under a "P" parent is read as an employee link.
                    switch (@class)
                    {
                        case "P":
                            #region
                            hr_md_orm_relationship r = null;
                            string valcheck = ent.base_cust_parameter.Where(x => x.param == "EMPSTATTERMINATECODE").Select(x => x.val1).FirstOrDefault();
                            string valcheck2 = ent.base_cust_parameter.Where(x => x.param == "OCCUPIEDRANGEDAYFROMVACANT").Select(x => x.val1).FirstOrDefault();
                            // val2 is the day offset from OCCUPIEDRANGEDAYFROMVACANT; it stays 0
                            // when the parameter is missing, blank or not an integer. For example,
                            // "7" makes val the date seven days after today.
                            int val2 = 0;
                            if (!(string.IsNullOrWhiteSpace(valcheck2))){
                                if (!int.TryParse(valcheck2, out val2)){
                                    val2 = 0;
                                }
                            }
                            string val = Converter.DatetimeToDateStrDB8(now.AddDays(val2));

                            r = ent.hr_md_orm_relationship.Where(x => x.landscape == "100" && x.@object == Items.rel_object && x.@class == "P" && x.rel_dir == "A" && x.rel_type == "003" && x.rel_class == "E" && x.start_date.CompareTo(now8) <= 0 && x.end_date.CompareTo(now8) >= 0).FirstOrDefault();

                            // If the employee has no master record valid today, FirstOrDefault
                            // gives null and no entry is added.
                            result = ent.hr_md_emp_md0001.Where(y => y.landscape == "100" && y.emp_id == Items.rel_object && y.start_date.CompareTo(now8)<=0 && y.end_date.CompareTo(now8)>= 0).Select(y => new ObjectTree{
                                id="E"+y.emp_id, 
                                object_id = y.emp_id, 
                                object_type = "E", 
                                text = y.emp_id + " - " + y.full_name, 
                                text_object = y.full_name, 
                                rel_dir_to_parent = Items.rel_dir, 
                                rel_type_to_parent = Items.rel_type, 
                                par_object_id = Items.@object, 
                                par_object_type = Items.@class, 
                                start_date = y.start_date, 
                                end_date = y.end_date, 
                                version = Items.version, 
                                status = Items.status, 
                                leaf = true
                            }).FirstOrDefault();
                            if (result != null)
                                ListResult.Add(result);
                            break;
                        #endregion
                        case "O":
                            #region
                            // Only the period of the linked object valid today is taken.
                            var TextObject = ent.hr_md_orm_object.Where(y => y.landscape == "100" && y.@object == Items.rel_object && y.@class == Items.rel_class && y.start_date.CompareTo(now8) <= 0 && y.end_date.CompareTo(now8) >= 0).Select(y => new ObjectTree { 
                                id = y.@class + y.@object, 
                                object_id = y.@object, 
                                object_type = y.@class, 
                                text = y.@object + " - " + y.description, 
                                text_object = y.description, 
                                rel_dir_to_parent = Items.rel_dir, 
                                rel_type_to_parent = Items.rel_type, 
                                par_object_id = Items.@object, 
                                par_object_type = Items.@class, 
                                start_date = y.start_date, 
                                end_date = y.end_date, 
                                version = y.version,
                                status = y.status, 
                                leaf = false
                            });
                            // AddRange runs the query, and a linked object with no period valid
                            // today adds nothing.
                            ListResult.AddRange(TextObject);
                            continue;
                            #endregion
                    }
                }
            }
            catch (Exception)
            {

            }
            // If any query throws, the catch leaves the list with the nodes added before the
            // failure.
            return ListResult;
        }
        public List<ObjectTree> GetObjectTreeByQuery(string @object, string @class, string rel_structure_code, string keyDate)
        {
            List<ObjectTree> ListResult = new List<ObjectTree>();
            MessageResult Message = new MessageResult();
            ZentaRaEntities ent = new ZentaRaEntities();
            string now8 = Converter.DatetimeToDateStrDB8(DateTime.Today);
            Message.type = "S";
            try
            {
                if (@object != "")
                {
                    // The connection string comes from the Enterprise Library database named
                    // "ZentaRa_EntlibCon"; SqlDataAdapter.Fill opens and closes the connection on
                    // each call.
                    Database Db = DatabaseFactory.CreateDatabase("ZentaRa_EntlibCon");
                    DataTable dt = new DataTable();
                    System.Data.SqlClient.SqlConnection Conn = new System.Data.SqlClient.SqlConnection(Db.ConnectionString);
                    string relClassFilter = "";
                    // Only for structure code "O-O*A" are children limited to units.
                    if (rel_structure_code == "O-O*A")
                        relClassFilter = "and mr.rel_class='O'";
                    // The left join keeps children that have no object description valid today;
                    // their text columns come back as DBNull, which ToString turns into an empty
                    // string. Rows with relationship type "001" get is_head_position "false" and
                    // all others "true". The icon is the class icon for types "001" and "003" and
                    // the "002" icon otherwise.
                    System.Data.SqlClient.SqlCommand Cmd1 = new System.Data.SqlClient.SqlCommand(
        @"SELECT  DISTINCT   mr.rel_object AS object_id ,
           ds.object + ' - ' + ds.description AS text ,
           ds.description AS text_object ,
           mr.start_date ,
           mr.end_date ,
           mr.rel_class + mr.rel_object AS id ,
           mr.rel_class AS object_type ,
           mr.object AS par_object_id ,
           mr.class AS par_object_type ,
           mr.rel_dir AS rel_dir_to_parent ,
           mr.rel_type rel_type_to_parent ,
           1 AS version ,
           1 AS status ,
           'false' AS leaf ,
           '100' AS landscape ,
           CASE WHEN mr.rel_type = '001' THEN 'false'
                ELSE 'true'
           END AS is_head_position,
          CASE WHEN mr.rel_type = '001' THEN (SELECT icon FROM dbo.hr_cust_orm_object WHERE class=mr.rel_class AND rel_type_to_parent='')
		  WHEN mr.rel_type = '003' THEN (SELECT icon FROM dbo.hr_cust_orm_object WHERE class=mr.rel_class AND rel_type_to_parent='')
                ELSE (SELECT icon FROM dbo.hr_cust_orm_object WHERE class=mr.rel_class AND rel_type_to_parent='002')
           END AS iconCls
  FROM    dbo.hr_md_orm_relationship AS mr
          LEFT JOIN hr_md_orm_object AS ds ON ds.class = mr.rel_class
                                              AND ds.object = mr.rel_object
                                              AND ds.start_date <= '" + now8 + @"'
                                              AND ds.end_date >= '" + now8 + @"'
  WHERE   mr.object = @object_id
          AND mr.class = @class_id
          AND mr.rel_dir = 'A' 
          AND mr.start_date <= '" + now8 + @"' 
          AND mr.end_date >= '" + now8 + @"' " + relClassFilter + @" ORDER BY rel_class DESC",
          Conn
          );
                    // A null id or class is sent as an empty string.
                    Cmd1.Parameters.AddWithValue("@object_id", @object ?? "");
                    Cmd1.Parameters.AddWithValue("@class_id", @class ?? "");
                    System.Data.SqlClient.SqlDataAdapter Da1 = new System.Data.SqlClient.SqlDataAdapter(Cmd1);
                    Da1.Fill(dt);
                    foreach (DataRow dr in dt.Rows)
                    {
                        // DISTINCT can return the same id more than once with different dates, so
                        // an earlier node with this id is removed and the later row replaces it at
                        // the end of the list.
                        if (ListResult.Count() > 0)
                            ListResult = ListResult.Where(x => x.id != dr["id"].ToString()).ToList();
                        ObjectTree result = new ObjectTree();
                        result.object_id = dr["object_id"].ToString();
                        result.start_date = dr["start_date"].ToString();
                        result.end_date = dr["end_date"].ToString();
                        result.id = dr["id"].ToString();
                        result.object_type = dr["object_type"].ToString();
                        result.par_object_id = dr["par_object_id"].ToString();
                        result.par_object_type = dr["par_object_type"].ToString();
                        result.rel_dir_to_parent = dr["rel_dir_to_parent"].ToString();
                        result.rel_type_to_parent = dr["rel_type_to_parent"].ToString();
                        // Version and status are fixed at 1 for every node, whatever the
                        // relationship row holds.
                        result.version = 1;
                        result.status = 1;
                        result.iconCls = dr["iconCls"].ToString();
                        result.landscape = "100";
                        result.is_head_position = (dr["is_head_position"].ToString()=="true");
                        #region
                        // A position is vacant when no employee link covers today, bounds
                        // included.
                        if (dr["object_type"].ToString() == "P")
                        {
                            string vacancySql = "SELECT * FROM dbo.hr_md_orm_relationship WHERE object=@object_id and rel_class='E' AND class='P' AND rel_dir='A' AND start_date <= '" + now8 + "'  AND end_date >= '" + now8 + "' ";
                            DataTable dt2 = new DataTable();
                            System.Data.SqlClient.SqlCommand Cmd2 = new System.Data.SqlClient.SqlCommand(vacancySql, Conn);
                            Cmd2.Parameters.AddWithValue("@object_id", dr["object_id"].ToString());
                            new System.Data.SqlClient.SqlDataAdapter(Cmd2).Fill(dt2);
                            result.is_vacant = (dt2.Rows.Count <= 0);
                        }
                        #endregion
                        // Units, positions and other non-employee classes are expandable nodes
                        // that use the joined description.
                        if (dr["object_type"].ToString() != "E")
                        {
                            result.text = dr["text"].ToString();
                            result.text_object = dr["text_object"].ToString();
                            result.leaf = false;
                        }
                        else
                        {
                            // Employee text comes from the master record, the period valid today
                            // first. If none exists, Rows[0] throws, and the catch returns the
                            // nodes built so far.
                            string employeeSql = "SELECT emp_id+' - '+ full_name AS fullname,full_name FROM dbo.hr_md_emp_md0001 WHERE emp_id=@emp_id ORDER BY CASE WHEN start_date <= @today AND end_date >= @today THEN 0 ELSE 1 END";
                            DataTable dt1 = new DataTable();
                            System.Data.SqlClient.SqlCommand Cmd3 = new System.Data.SqlClient.SqlCommand(employeeSql, Conn);
                            Cmd3.Parameters.AddWithValue("@emp_id", dr["object_id"].ToString());
                            Cmd3.Parameters.AddWithValue("@today", now8);
                            new System.Data.SqlClient.SqlDataAdapter(Cmd3).Fill(dt1);
                            result.text = dt1.Rows[0]["fullname"].ToString();
                            result.text_object = dt1.Rows[0]["full_name"].ToString();
                            result.leaf = true;
                        }
                        ListResult.Add(result);

                    }
                    // The connection is closed here only on success.
                    Conn.Close();
                }
                else
                    ListResult = GetRoot("");
            }
            catch (Exception Ex)
            {
                Message.text = Ex.Message;
                Message.type = "E";
            }
            // Nodes flagged as head positions come first. OrderByDescending is stable, so inside
            // each group the SQL order by rel_class, as changed by the duplicate removal above, is
            // kept.
            if(ListResult.Count() >0)
                ListResult = ListResult.OrderByDescending(a => a.is_head_position.ToString()).ToList();
            return ListResult;
        }
        /// <summary>
        /// Returns the top-level units: class "O" objects valid today that are not the target of
        /// any unit-to-unit direction "A" type "001" relationship valid today. Each node gets the
        /// unit icon. Parent fields are left unset and status is 1.
        /// </summary>
        public List<ObjectTree> GetRoot(string keyDate)
        {
            Database Db = DatabaseFactory.CreateDatabase("ZentaRa_EntlibCon");
            DataTable dt = new DataTable();
            System.Data.SqlClient.SqlConnection Conn = new System.Data.SqlClient.SqlConnection(Db.ConnectionString);
            List<ObjectTree> ListResult = new List<ObjectTree>();
            string now8 = Converter.DatetimeToDateStrDB8(DateTime.Today);
                new System.Data.SqlClient.SqlDataAdapter(new System.Data.SqlClient.SqlCommand(
        " SELECT  mo.* ,"
        + "        class + object AS id ,"
        + "        object AS object_id ,"
        + "        ( SELECT    icon"
        + "          FROM      dbo.hr_cust_orm_object"
        + "          WHERE     class = 'O' AND rel_type_to_parent = ''"
        + "        ) AS iconCls ,"
        + "        mo.class AS object_type ,"
        + "        description AS text_object ,"
        + "       description AS text"
        + " FROM    hr_md_orm_object AS mo"
        + " WHERE   class = 'O'"
        + "       AND start_date <= '" + now8 + "'"
        + "       AND end_date >= '" + now8 + "'"
        + "       AND object NOT IN ( SELECT  rel_object AS object" 
        + "                            FROM    dbo.hr_md_orm_relationship"
        + "                            WHERE   rel_class = 'O'"
        + "                                   AND rel_dir = 'A'"
        + "                                   AND rel_type = '001'"
        + "                                   AND start_date <= '" + now8 + "' "
        + "                                    AND end_date >= '" + now8 + "' )", Conn)).Fill(dt);
                // One node per root row, with its id built from class and object id.
                foreach (DataRow dr in dt.Rows)
                    ListResult.Add(
                        new ObjectTree { 
                            end_date = dr["end_date"].ToString(), 
                            iconCls = dr["iconCls"].ToString(), 
                            id = dr["id"].ToString(), 
                            object_id = dr["object_id"].ToString(), 
                            object_type = dr["object_type"].ToString(), 
                            start_date = dr["start_date"].ToString(), 
                            status = 1, 
                            text = dr["text"].ToString(), 
                            text_object = dr["text_object"].ToString() 
                        });
                // Fill already closes the connection it opened, so this only makes sure it is
                // closed before the list is returned.
                Conn.Close();            
            return ListResult;
        }
    }
}
