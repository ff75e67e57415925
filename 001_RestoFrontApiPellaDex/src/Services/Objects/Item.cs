/*
 * Plain id and name pair with no serialization attributes.
 */
namespace Resto.Front.Api.PellaDex.Services.Objects
{
    public class Item
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}
