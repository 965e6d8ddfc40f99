/*
 * Carries one node of the organisation tree as HRORM's root and tree queries return it and the
 * example program prints it as JSON; it holds data only, with no behaviour.
 */
namespace SoldeVex.ZentaRa.Product.HR.DataContract.HR.OM
{
    /// <summary>
    /// One node of the organisation tree: a unit, position or employee under its parent.
    /// </summary>
    public class ObjectTree
    {
        /// <summary>
        /// The tests expect id as class followed by object, such as "OO2", and text as object, dash
        /// and description, such as "O2 - North".
        /// </summary>
        public string id { get; set; }
        public string object_id { get; set; }
        public string object_type { get; set; }
        public string text { get; set; }
        public string text_object { get; set; }
        public string rel_dir_to_parent { get; set; }
        public string rel_type_to_parent { get; set; }
        public string par_object_id { get; set; }
        public string par_object_type { get; set; }
        public string start_date { get; set; }
        public string end_date { get; set; }
        public int version { get; set; }
        public int status { get; set; }
        public bool leaf { get; set; }
        public string iconCls { get; set; }
        public string landscape { get; set; }
        public bool is_head_position { get; set; }
        public bool is_vacant { get; set; }
    }
}
