/*
 * DebugList adds es, fr and pt-BR to List; both embed the const Default, which works despite its
 * later declaration because a const is a compile-time value.
 */
namespace PelraRen.WPF.Commons;

public static class SupportedCultures
{
    public static readonly List<string> DebugList = ["ar", "de", Default, "es", "fr", "it", "pl", "pt-BR", "ru"];
    public static readonly List<string> List = ["ar", "de", Default, "it", "pl", "ru"];
    public const string Default = "en";
}
