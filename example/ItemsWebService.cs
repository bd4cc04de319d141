/*
 * Calls a remote items API, whose base address comes from the ItemsApi setting, to check, fetch
 * and add items, passing each call's token through.
 */
using Melrinix.Common.RESTAPI.Services;
using Microsoft.Extensions.Configuration;
using System.Threading.Tasks;

namespace Melrinix.Example
{
    public class ItemsWebService : BaseWebService
    {
        private readonly string _itemsUrl;

        public ItemsWebService(IConfiguration config) : base(config)
        {
            // The setting must end with a slash, as the tests' address does, because "items" is
            // appended directly.
            _itemsUrl = config["ItemsApi"] + "items";
        }

        public Task<bool> Exists(string token, int id) => WasGetCallSuccessful(token, $"{_itemsUrl}/{id}");
        public Task<Item> Get(string token, int id) => Operate<Item>(token, $"{_itemsUrl}/{id}");
        public Task<Item> Add(string token, Item item) => Operate<Item>(token, _itemsUrl, item);
    }
}
