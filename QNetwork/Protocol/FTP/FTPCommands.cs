namespace QNetwork.Protocol.FTP
{
    public enum FTPCommands
    {
        /// <summary>
        /// Unknow is 0, so an unset or unrecognised command defaults here.
        /// </summary>
        Unknow,
        /// <summary>
        /// The values after USER follow declaration order, so inserting a member renumbers every
        /// later command.
        /// </summary>
        USER = 1,
        PASS,
        PASV,
        //entering directory
        CWD,
        //directory content request            
        LIST,
        MLSD,
        //download file            
        RETR,
        //pwd            
        PWD,
        //Transfer mode
        TYPE,            
        SYST,
        //file size request                
        SIZE,
        //a keep alive message
        NOOP
    }
}
