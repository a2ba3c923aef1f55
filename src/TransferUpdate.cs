/*
 * Progress snapshot: only Status is required, and other fields default to zero or null.
 */
namespace AirFits;

sealed record TransferUpdate(string Status, string? Detail = null, int Copied = 0, long Bytes = 0, long Total = 0, double BytesPerSecond = 0);
