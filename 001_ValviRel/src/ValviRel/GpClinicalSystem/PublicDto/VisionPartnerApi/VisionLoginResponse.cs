namespace valviRel.GpClinicalSystem.PublicDto.VisionPartnerApi
{
    /// <summary>
    /// Later calls should use the returned VisionRegion, since it can differ from the region sent
    /// in the login request.
    /// </summary>
    public class VisionLoginResponse
    {
        public string Token { get; set; }

        /// <summary>
        /// The region from which Vision has served the AuthorisationToken
        /// UK routed users may be in the server already, EU routed users may end up
        /// in a different server after login (e.g. if all connections to EU-nsh are full)
        /// so we return the assigned server from the login response here
        /// </summary>
        public string VisionRegion { get; set; }
    }
}
