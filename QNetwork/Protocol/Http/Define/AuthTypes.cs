namespace QNetwork.Protocol.Http.Define
{
    /// <summary>
    /// 认证方式
    /// </summary>
    public enum AuthTypes
    {
        /// <summary>
        /// The values start at 1, so a default(AuthTypes) of 0 matches no member.
        /// </summary>
        Anonymous = 1, //匿名
        Basic = 2, //明文
        Digest=3   //密文
    }

}
