/*
 * Serves items from a static dictionary. It reads one item by id, adds one under an id the server
 * assigns, and copies one through the items API using the caller's token. Actions run inside
 * Perform or PerformAsync, which the tests show turning a thrown BadHttpRequestException into a
 * problem response that carries its status.
 */
using Melrinix.Common.RESTAPI.Attributes;
using Melrinix.Common.RESTAPI.Controllers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Melrinix.Example
{
    [Route("items")]
    public class ItemsController : OurControllerBase
    {
        /// <summary>
        /// Static, so items outlive the per-request controller instances; id 1 is seeded.
        /// </summary>
        private static readonly ConcurrentDictionary<int, Item> _items = new() { [1] = new Item(1, "Pen") };
        private static int _lastId = 1;
        private readonly ItemsWebService _upstream;

        public ItemsController(ItemsWebService upstream)
        {
            _upstream = upstream;
        }

        [HttpGet("{id}")]
        [Authorize]
        public ActionResult Get(int id) => Perform(id, x => _items.TryGetValue((int)x, out var item)
            ? Ok(item)
            : throw new BadHttpRequestException($"No item {x}", StatusCodes.Status404NotFound));

        [HttpPost]
        [UserOrSolutionAuthorize("Melrinix.Example")]
        public ActionResult Post(Item item) => Perform(() =>
        {
            if (string.IsNullOrEmpty(item.Name))
                throw new BadHttpRequestException("The item's name is empty");
            // Any Id the client sent is replaced. Interlocked gives concurrent posts distinct ids,
            // starting at 2 after the seed.
            var added = item with { Id = Interlocked.Increment(ref _lastId) };
            _items[added.Id] = added;
            return CreatedAtAction(nameof(Get), new { id = added.Id }, added);
        });

        [HttpPost("{id}/copy")]
        [Authorize]
        public Task<ActionResult> Copy(int id) => PerformAsync(async () =>
        {
            var token = HttpContext.Items["Token"] as string;
            // Makes three upstream calls: a 404 here if the item is missing, then a fetch and a
            // re-add, which gives the copy a new id.
            if (!await _upstream.Exists(token, id))
                throw new BadHttpRequestException($"No item {id} upstream", StatusCodes.Status404NotFound);
            var item = await _upstream.Get(token, id);
            return Ok(await _upstream.Add(token, item));
        });
    }
}
