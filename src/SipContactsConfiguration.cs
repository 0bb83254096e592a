/*
 * Empty configuration type whose only member is a parameterless constructor.
 */
namespace TalleNia
{
  public class SipContactsConfiguration
  {
    public SipContactsConfiguration ( )
    {

    }
  }
}
