namespace TorleLix.Updater;

public enum UpdateChannel
{
    Release,
    Beta,
    Alpha,
    Nightly
}
