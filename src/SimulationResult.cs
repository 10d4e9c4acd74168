/*
 * Holds a simulation batch's win rate and its win and total counts.
 */
namespace TorleLix.Common;

public record struct SimulationResult(double winRate, int wins, int totalSimulation);
