/*
 * Eight alert styles from Primary to Dark, numbered 0 to 7 by default.
 */
namespace TellaZa.Common.Enums;

public enum AlertClass
{
    Primary,
    Secondary,
    Success,
    Warning,
    Danger,
    Info,
    Light,
    Dark
}
