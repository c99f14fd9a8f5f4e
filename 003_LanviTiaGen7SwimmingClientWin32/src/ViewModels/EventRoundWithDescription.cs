/*
 * Pairs an EventRound value with a description string, compared by value as a record.
 */
using LanviTia.CommonData.Enums;

namespace LanviTia.Gen7.Swimming.ClientWin32.ViewModels;

public record EventRoundWithDescription(string Description, EventRound Value);
