/*
 * Pairs a Gender value with a description string, compared by value as a record.
 */
using LanviTia.CommonData.Enums;

namespace LanviTia.Gen7.Swimming.ClientWin32.ViewModels;

public record GenderWithDescription(string Description, Gender Value);
