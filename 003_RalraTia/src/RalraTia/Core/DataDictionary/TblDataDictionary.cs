/*
 * Entity for one row of a data dictionary table, with each property mapped to a lower-case column
 * name through DataAnnotations attributes. Id is the key. StringLength caps most string columns,
 * and strings without it declare no limit. Many flags are non-nullable Int16 values, while the
 * int?, double? and DateTime? columns can hold null. Active and Branches carry no Column
 * attribute, and IncludeInBranch checks a branch name against Branches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalraTia.Core.DataDictionary
{
    public  class TblDataDictionary
    {
        /// <summary>
        /// [Key] makes Id the entity key, so each row needs a distinct id value.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]
        [System.ComponentModel.DataAnnotations.Schema.Column("id")]
        public int Id { get; set; }
        /// <summary>
        /// Each StringLength sets the maximum character count that DataAnnotations validation
        /// checks, and schema tools that read it use it as the column length. TableName allows up
        /// to 100 characters.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.Column("table_name")]
        [System.ComponentModel.DataAnnotations.StringLength(100)]
        public string TableName { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("table_desc")]
        [System.ComponentModel.DataAnnotations.StringLength(100)]
        public string TableDesc { get; set; }
        /// <summary>
        /// RelatedTask has a tighter 20-character limit than the neighbouring 100-character text
        /// columns.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.Column("related_task")]
        [System.ComponentModel.DataAnnotations.StringLength(20)]
        public string RelatedTask { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("source")]
        [System.ComponentModel.DataAnnotations.StringLength(100)]
        public string Source { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("sourcetype")]
        [System.ComponentModel.DataAnnotations.StringLength(50)]
        public string Sourcetype { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("validationtest")]
        [System.ComponentModel.DataAnnotations.StringLength(50)]
        public string Validationtest { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("validationstatus")]
        [System.ComponentModel.DataAnnotations.StringLength(50)]
        public string Validationstatus { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("validatefield")]
        [System.ComponentModel.DataAnnotations.StringLength(50)]
        public string Validatefield { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("validatetable")]
        [System.ComponentModel.DataAnnotations.StringLength(50)]
        public string Validatetable { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("lane_test")]
        [System.ComponentModel.DataAnnotations.StringLength(50)]
        public string LaneTest { get; set; }
        /// <summary>
        /// The Int16 flag columns such as this one are not nullable, so they have no null state and
        /// a new object holds 0.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.Column("availableforoutput")]
        public Int16 Availableforoutput { get; set; }
        /// <summary>
        /// Nullable int columns read back as null where no value is stored, unlike the Int16
        /// columns.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.Column("displaylevel")]
        public int? Displaylevel { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("sort")]
        public int? Sort { get; set; }
        /// <summary>
        /// Dates are DateTime?, so an unset date stays null rather than DateTime.MinValue.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.Column("dateemptied")]
        public DateTime? Dateemptied { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("dateoflastfill")]
        public DateTime? Dateoflastfill { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("totalelements")]
        public int? Totalelements { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("view")]
        [System.ComponentModel.DataAnnotations.StringLength(50)]
        public string View { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("viewelements")]
        public int? Viewelements { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("initialclear")]
        public Int16 Initialclear { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("normalize")]
        public Int16 Normalize { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("normalizedestinationtable")]
        [System.ComponentModel.DataAnnotations.StringLength(100)]
        public string Normalizedestinationtable { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("normalizenewdatafield")]
        [System.ComponentModel.DataAnnotations.StringLength(100)]
        public string Normalizenewdatafield { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("normalizenewkeyfield")]
        [System.ComponentModel.DataAnnotations.StringLength(100)]
        public string Normalizenewkeyfield { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("normalizekeylist")]
        [System.ComponentModel.DataAnnotations.StringLength(200)]
        public string Normalizekeylist { get; set; }
        /// <summary>
        /// No StringLength is declared here, unlike Normalizekeylist just above with its limit of
        /// 200.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.Column("normalizelooplist")]
        public string Normalizelooplist { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("normalizedate")]
        public DateTime? Normalizedate { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("date_last_read_write")]
        public DateTime? DateLastReadWrite { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("date_created")]
        public DateTime? DateCreated { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("exportfilename")]
        [System.ComponentModel.DataAnnotations.StringLength(200)]
        public string Exportfilename { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("exportme")]
        public Int16 Exportme { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("table_active")]
        public Int16 TableActive { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("surviveversions")]
        public Int16 Surviveversions { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("cansurviveversions")]
        public Int16 Cansurviveversions { get; set; }
        /// <summary>
        /// Refreshtimeseconds is the only floating-point column, held as a nullable double, so
        /// fractional seconds can be stored.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.Column("refreshtimeseconds")]
        public double? Refreshtimeseconds { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("refreshme")]
        public Int16 Refreshme { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("importfilename")]
        [System.ComponentModel.DataAnnotations.StringLength(200)]
        public string Importfilename { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("importme")]
        public Int16 Importme { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("importtype")]
        [System.ComponentModel.DataAnnotations.StringLength(50)]
        public string Importtype { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("importexcelrangename")]
        [System.ComponentModel.DataAnnotations.StringLength(50)]
        public string Importexcelrangename { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("importaccesstablename")]
        [System.ComponentModel.DataAnnotations.StringLength(50)]
        public string Importaccesstablename { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("importduration")]
        public int? Importduration { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("validateacknowledge")]
        public Int16 Validateacknowledge { get; set; }
        /// <summary>
        /// Validateinstructions and Validatecomment, like Information and the long description
        /// columns, carry no declared length limit.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.Column("validateinstructions")]
        public string Validateinstructions { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("validatecomment")]
        public string Validatecomment { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("optio")]
        [System.ComponentModel.DataAnnotations.StringLength(50)]
        public string Optio { get; set; }
        /// <summary>
        /// Fieldstring allows up to 255 characters, the widest limit declared in this class, which
        /// it shares with Specname, KeyConcatenation and SheetName.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.Column("fieldstring")]
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string Fieldstring { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("elementstrue")]
        public int? Elementstrue { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("elementsfalse")]
        public int? Elementsfalse { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("mimapchoicekey")]
        [System.ComponentModel.DataAnnotations.StringLength(50)]
        public string Mimapchoicekey { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("mpmapchoicekey")]
        [System.ComponentModel.DataAnnotations.StringLength(50)]
        public string Mpmapchoicekey { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("actionqueryreset")]
        [System.ComponentModel.DataAnnotations.StringLength(100)]
        public string Actionqueryreset { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("actionqueryzero")]
        [System.ComponentModel.DataAnnotations.StringLength(100)]
        public string Actionqueryzero { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("windowleft")]
        public int? Windowleft { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("windowtop")]
        public int? Windowtop { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("windowheight")]
        public int? Windowheight { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("windowwidth")]
        public int? Windowwidth { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("information")]
        public string Information { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("processstepname")]
        [System.ComponentModel.DataAnnotations.StringLength(100)]
        public string Processstepname { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("processsteporder")]
        public int? Processsteporder { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("processstepdescription")]
        public string Processstepdescription { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("processstepvbacodebefore")]
        [System.ComponentModel.DataAnnotations.StringLength(100)]
        public string Processstepvbacodebefore { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("processstepvbacodeafter")]
        [System.ComponentModel.DataAnnotations.StringLength(100)]
        public string Processstepvbacodeafter { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("processsteplongdescription")]
        public string Processsteplongdescription { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("calculatecurrentelements")]
        public Int16 Calculatecurrentelements { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("ignore")]
        public Int16 Ignore { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("defaultsort")]
        public int? Defaultsort { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("filtersortfield")]
        [System.ComponentModel.DataAnnotations.StringLength(50)]
        public string Filtersortfield { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("current_elements")]
        public int? CurrentElements { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("table_description")]
        public string TableDescription { get; set; }
        /// <summary>
        /// RelatedTableName allows only 50 characters, while TableName and TableNameAlt allow 100.
        /// A name between 51 and 100 characters is therefore valid in those two columns but fails
        /// validation here.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.Column("related_table_name")]
        [System.ComponentModel.DataAnnotations.StringLength(50)]
        public string RelatedTableName { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("form_name")]
        [System.ComponentModel.DataAnnotations.StringLength(50)]
        public string FormName { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("specname")]
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string Specname { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("linktext")]
        [System.ComponentModel.DataAnnotations.StringLength(100)]
        public string Linktext { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("bytesperrecord")]
        public int? Bytesperrecord { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("processtime")]
        public int? Processtime { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("table_name_alt")]
        [System.ComponentModel.DataAnnotations.StringLength(100)]
        public string TableNameAlt { get; set; }
        /// <summary>
        /// Capped at 5 characters, so "xlsx" fits but a six-character extension fails validation.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.Column("exportfileextension")]
        [System.ComponentModel.DataAnnotations.StringLength(5)]
        public string Exportfileextension { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("excelvbatorun")]
        [System.ComponentModel.DataAnnotations.StringLength(50)]
        public string Excelvbatorun { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("visibleinform")]
        public Int16 Visibleinform { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("key_concatenation")]
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string KeyConcatenation { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("excelexport")]
        public Int16 Excelexport { get; set; }
        /// <summary>
        /// Capped at a single character but typed as a string, so it can also be empty or null.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.Column("seperatorchar")]
        [System.ComponentModel.DataAnnotations.StringLength(1)]
        public string SeperatorChar { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.Column("sheetname")]
        [System.ComponentModel.DataAnnotations.StringLength(255)]
        public string SheetName { get; set; }
        /// <summary>
        /// Has no Column attribute, so these annotations give it no explicit column name.
        /// </summary>
        public bool Active { get; set; }

        /// <summary>
        /// Lower-cases the argument but compares it with the Branches entries as they are stored,
        /// so entries must already be lower case to match. With Branches ["qa"], "QA" gives true;
        /// with ["QA"], it gives false. An empty list gives false, and a null argument throws
        /// NullReferenceException.
        /// </summary>
        public bool IncludeInBranch(string branch)
        {
            return Branches.Any(t => t == branch.ToLower());
        }
        /// <summary>
        /// Starts empty, so IncludeInBranch returns false until branches are added. Like Active, it
        /// has no Column attribute.
        /// </summary>
        public List<string> Branches { get; set; } = new List<string>();
    }
}
