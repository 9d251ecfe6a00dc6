/*
 * Builds integer error codes by adding three private parts: a category in steps of 10000, an
 * optional field in steps of 100, and a type below 100. Only the sums are public, grouped by
 * category, so a code can be split back into its parts: 66156 is 60000 (Pdf) plus 6100 (Html) plus
 * 56 (RenderFailed). The parts never overlap because every field value stays below 10000 and every
 * type value stays below 100.
 */
namespace PelraRen.WPF.Commons;

public static class ErrorCode
{
    /// <summary>
    /// Category bases are 10000 apart, which leaves four digits below each base for field plus
    /// type; Unknown sits far above the other bases.
    /// </summary>
    private static class Category
    {
        public const int Profile  = 10000;
        public const int Pfm      = 20000;
        public const int Config   = 30000;
        public const int Database = 40000;
        public const int PF200    = 50000;
        public const int Pdf      = 60000;
        public const int Csv      = 70000;

        public const int Unknown  = 990000;
    }

    /// <summary>
    /// Kinds of failure, each under 100 so they fit beneath a field value without carrying into it.
    /// </summary>
    private static class Type
    {
        public const int Null         = 1;
        public const int NotFound     = 2;
        public const int Duplicate    = 3;
        public const int Invalid      = 4;
        public const int OutOfRange   = 5;
        public const int Forbidden    = 6;
        public const int Locked       = 7;
        public const int Expired      = 8;
        public const int Timeout      = 9;
        public const int Conflict     = 10;
        public const int Dependency   = 11;
        public const int Unauthorized = 12;

        /// <summary>
        /// Values from 50 up name operations or states such as insert, init or render, and stay
        /// apart from the 1 to 12 range above.
        /// </summary>
        public const int NotInit      = 50;
        public const int Insert       = 51;
        public const int Update       = 52;
        public const int Delete       = 53;
        public const int InitFailed   = 54;
        public const int Corrupted    = 55;
        public const int RenderFailed = 56;
        public const int MergeFailed  = 57;
        public const int SaveFailed   = 58;

        /// <summary>
        /// 99 is the highest two-digit value, so Unknown never meets a named type.
        /// </summary>
        public const int Unknown      = 99;
    }

    /// <summary>
    /// Field values are multiples of 100 up to 9900, so adding one to a category never reaches the
    /// next category base; None is 0 for codes tied to no field.
    /// </summary>
    private static class Field
    {
        public const int None            = 0;
        public const int Id              = 100;
        public const int AccountIDCloud  = 200;
        public const int Email           = 300;
        public const int Name            = 400;
        public const int Gender          = 500;
        public const int Birthday        = 600;
        public const int Height          = 700;
        public const int Weight          = 800;
        public const int UnitType        = 900;
        public const int DateFormat      = 1000;
        public const int TimeFormat      = 1100;
        public const int Region          = 1200;
        public const int BestValue       = 1300;
        public const int BestValueType   = 1400;
        public const int MeasureDate     = 2000;
        public const int Read            = 2100;
        public const int Key             = 3000;
        public const int File            = 6000;
        public const int Html            = 6100;
        public const int Merge           = 6200;
        public const int Save            = 6300;
        public const int Chromium        = 6400;
        public const int Import          = 8000;
        public const int Export          = 8100;
        public const int Unknown         = 9900;
    }

    /// <summary>
    /// Codes without a field, such as NotFound, are just category plus type, so they fall between
    /// the base and the base plus 99.
    /// </summary>
    public static class Profile
    {
        public const int NotFound         = Category.Profile + Type.NotFound; // 10,002
        public const int InsertFailed     = Category.Profile + Type.Insert;   // 10,051
        public const int UpdateFailed     = Category.Profile + Type.Update;   // 10,052
        public const int DeleteFailed     = Category.Profile + Type.Delete;   // 10,053

        public const int EmailNull        = Category.Profile + Field.Email     + Type.Null;          // 10,301
        public const int EmailDuplicate   = Category.Profile + Field.Email     + Type.Duplicate;     // 10,303
        public const int EmailInvalid     = Category.Profile + Field.Email     + Type.Invalid;       // 10,304
        
        public const int NameNull         = Category.Profile + Field.Name      + Type.Null;          // 10,401
        public const int NameInvalid      = Category.Profile + Field.Name      + Type.Invalid;       // 10,404
        
        public const int BirthdayNull     = Category.Profile + Field.Birthday  + Type.Null;          // 10,601
        public const int BirthdayInvalid  = Category.Profile + Field.Birthday  + Type.Invalid;       // 10,604

        public const int DeleteDependency = Category.Profile + Field.Id        + Type.Dependency;    // 10,111

        public const int Unknown          = Category.Profile + Type.Unknown;                         // 10,099
    }

    /// <summary>
    /// MeasureDate adds 2000, so both field codes land in the 22000s rather than near the 20000
    /// base.
    /// </summary>
    public static class Pfm
    {
        public const int NotFound            = Category.Pfm + Type.NotFound;    // 20,002
        
        public const int MeasureDateNull     = Category.Pfm + Field.MeasureDate + Type.Null;          // 22,001
        public const int MeasureDateInvalid  = Category.Pfm + Field.MeasureDate + Type.Invalid;       // 22,004

        public const int Unknown             = Category.Pfm + Type.Unknown;                           // 20,099
    }

    public static class Config
    {
        public const int NotFound         = Category.Config + Type.NotFound; // 30,002

        public const int KeyNull          = Category.Config + Field.Key  + Type.Null;     // 33,001

        public const int Unknown          = Category.Config + Type.Unknown;  // 30,099
    }

    /// <summary>
    /// Import and Export combine a field with the Unknown type, so both end in 99 like a catch-all
    /// but differ in the field hundreds.
    /// </summary>
    public static class Database
    {
        public const int NotInit          = Category.Database + Type.NotInit;    // 40,050
        public const int InitFailed       = Category.Database + Type.InitFailed; // 40,054
        public const int Corrupted        = Category.Database + Type.Corrupted;  // 40,055

        public const int Import           = Category.Database + Field.Import  + Type.Unknown; // 48,099
        public const int Export           = Category.Database + Field.Export  + Type.Unknown; // 48,199
        public const int Unknown          = Category.Database + Type.Unknown; // 40,099
    }

    /// <summary>
    /// Read codes add Field.Read, 2100, under the 50000 base; Locked has no field and sits just
    /// above the base.
    /// </summary>
    public static class  PF200
    {
        public const int ReadNull         = Category.PF200 + Field.Read    + Type.Null    ; // 52,101
        public const int ReadTimeout      = Category.PF200 + Field.Read    + Type.Timeout ; // 52,109
        public const int Locked           = Category.PF200                 + Type.Locked  ; // 50,007
        public const int Unknown          = Category.PF200                 + Type.Unknown ; // 50,099
    }

    /// <summary>
    /// Each Pdf code except Unknown adds one of five fields; RenderFailed pairs the Html field with
    /// a type from the operation range.
    /// </summary>
    public static class Pdf
    {
        public const int FileNull         = Category.Pdf + Field.File + Type.Null;      // 66,001
        public const int FileNotFound     = Category.Pdf + Field.File + Type.NotFound;  // 66,002
        public const int HtmlNull         = Category.Pdf + Field.Html + Type.Null;      // 66,101
        public const int HtmlInvalid      = Category.Pdf + Field.Html + Type.Invalid;   // 66,104
        public const int RenderFailed     = Category.Pdf + Field.Html + Type.RenderFailed; // 66,156
        public const int MergeFailed      = Category.Pdf + Field.Merge + Type.MergeFailed;  // 66,257
        public const int SaveFailed       = Category.Pdf + Field.Save + Type.SaveFailed;    // 66,358
        public const int ChromiumFailed   = Category.Pdf + Field.Chromium + Type.Unknown;   // 66,499

        public const int Unknown          = Category.Pdf + Type.Unknown; // 60,099
    }

    /// <summary>
    /// Csv reuses the File and Save field and type pairs of Pdf, so the last four digits match:
    /// 76001 and 66001 both end in 6001.
    /// </summary>
    public static class Csv
    {
        public const int FileNull         = Category.Csv + Field.File + Type.Null;            // 76,001
        public const int FileNotFound     = Category.Csv + Field.File + Type.NotFound;        // 76,002
        public const int SaveFailed       = Category.Csv + Field.Save + Type.SaveFailed;      // 76,358

        public const int Unknown          = Category.Csv + Type.Unknown; // 70,099
    }
}
