/*
 * Three access levels, with implicit values 0, 1 and 2.
 */
namespace Obtanix.Servlink.Telephone
{
    public enum Privilege { None, Monitor, Owner }
}
