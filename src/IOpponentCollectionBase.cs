/*
 * An opponent collection exposing a current monster, which may be null, and a settable progress
 * counter.
 */
namespace TorleLix.Common;

public interface IOpponentCollectionBase
{
    IFighter? CurrentMonster { get; }
    int Progress { get; set; }
}
