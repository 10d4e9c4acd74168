// STUB: declaration only, to be filled
namespace TorleLix.ServerCommunication.SSO;

public class SFAccountLoginResponse { }
public class SFAccountClientCharactersResponse { }
public class SFAccountCredentials { }
public class SFAccountLinkedCharacter { }
public class SFAccountSessionToken { }
public class SFAccount { }
public class SfAccount { }
