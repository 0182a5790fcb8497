using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Cyredor.Compute.Local.Models;

#nullable disable

namespace Cyredor.Compute.Local.Models.Migrations
{
    [DbContext(typeof(ComputeLocalContext))]
    [Migration("20220913145238_init-db")]
    public partial class initdb : Migration
    {
    }
}
