/*
 * Two byte-sized enums for notifications: type, with All at 0, and importance from Low 0 to High
 * 2.
 */
namespace Valmedex.Corelib.Enums;

public enum NotificationType : byte
{
    All,
    Account,
    Support,
    Anouncment,
    Marketing,
    Payment
}

public enum NotificationImportance : byte
{
    Low,
    Medium,
    High
}
