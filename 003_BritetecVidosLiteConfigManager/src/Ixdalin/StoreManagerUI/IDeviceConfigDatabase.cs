/*
 * Stores raw configuration bytes per device, with lookup and removal by IP address.
 */
namespace Ixdalin.StoreManagerUI;

public interface IDeviceConfigDatabase
{
    byte[] Read(string device);
    void Write(string device, byte[] data);
    bool Exist(string ipAddress);
    void Remove(string ipAddress);
}
