/*
 * Login level passed to SLSaveLogin, which casts it directly to TWR_LoginLevel, whose values 1 to
 * 4 it mirrors.
 */
namespace JalleRel.IO.Spf
{
    public enum SpfLoginLevel {
        User            = 1,
        Oem             = 2,
        Manufacturing   = 3,
        Development     = 4
    }
}
