namespace TorleLix.Exceptions;

/// <summary>Thrown when a command is sent for an account that has no game session.</summary>
public class NotLoggedInException(string message) : Exception(message);
