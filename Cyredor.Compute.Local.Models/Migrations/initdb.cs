using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Cyredor.Compute.Local.Models;

#nullable disable

namespace Cyredor.Compute.Local.Models.Migrations
{
    public partial class initdb : Migration
    {
    }
}
