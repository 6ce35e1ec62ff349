/*
 * Groups fixed tuner identifiers as 32-character string constants; DefaultUserId holds the same
 * text as Tuner.DefaultId, so change both together. Being const, each value is compiled into its
 * callers.
 */
namespace Pritatia.Efi.Database.Objects
{
    public static class DefaultTuners
    {
        public const string DefaultUserId = "436c07a729df480f94584d18ceb56aa8";
        public const string AdamLaymanId = "db11a6ee476e489189289b650be0ce22";
        public const string DougFlynnId = "3697d03813cf4eaa9f1d8e81d8653a63";
        public const string RyanWitteId = "c7416469dd6847d1b435624aae438a12";
        public const string RyanLunsfordId = "ca76163f4ee94ccca5f08b7680d95423";
        public const string TechnicalServicesId = "b540c7f821964ed1bf49ae0b237d94b4";
    }
}
