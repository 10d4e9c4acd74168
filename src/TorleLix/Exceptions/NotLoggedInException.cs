// STUB: declaration only, to be filled
namespace TorleLix.Exceptions;

public class NotLoggedInException : Exception { }
