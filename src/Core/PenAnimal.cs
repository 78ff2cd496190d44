/*
 * One smolkr as PenReader reads it from a live pen: only its sex and whether it is grown, which is
 * all the planner needs to count the herd and to pick a victim.
 */
namespace SmolkrPenGenderTargets.Core;

/// <summary>A smolkr's sex and maturity; an immature one is a pup.</summary>
internal readonly record struct PenAnimal(bool IsFemale, bool IsMature);
