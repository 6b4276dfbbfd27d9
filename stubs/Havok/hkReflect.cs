// Stand-in for Havok's native reflection (hkReflect) and the VDB's reflection helpers (hkVdbReflect):
// a reflected variable is an address plus a type; record types list named fields. Only what a line of
// 018_dist calls, plus builders for the records a test makes.
using System;

namespace hkReflect
{
    public enum Kind { Bool = 1, Int, Float, String, Record }

    /// <summary>A field of a record type. Fields flagged INTERNAL are shown only in the raw view.</summary>
    public unsafe struct Field
    {
        public const int INTERNAL = 1;
        public sbyte* m_name;
        public int m_offset;
        public int m_flags;
        public Type* m_type;
    }

    public unsafe struct Type
    {
        public sbyte* m_name;
        public int m_kind;
        public int m_size;
        public int m_numFields;
        public Field* m_fields;

        public static Type* create(string name, Kind kind, int size)
        {
            Type* t = hkMemHeap.New<Type>();
            t->m_name = hkMemHeap.Utf8(name);
            t->m_kind = (int)kind;
            t->m_size = size;
            return t;
        }

        /// <summary>A record type; its fields are laid out one after another in the given order.</summary>
        public static Type* createRecord(string name, string[] fieldNames, Type*[] fieldTypes, int[] fieldFlags)
        {
            Type* t = create(name, Kind.Record, 0);
            t->m_numFields = fieldNames.Length;
            t->m_fields = (Field*)hkMemHeap.alloc(Math.Max(1, fieldNames.Length) * sizeof(Field));
            for (int i = 0; i < fieldNames.Length; i++)
            {
                t->m_fields[i].m_name = hkMemHeap.Utf8(fieldNames[i]);
                t->m_fields[i].m_type = fieldTypes[i];
                t->m_fields[i].m_flags = fieldFlags[i];
                t->m_fields[i].m_offset = t->m_size;
                t->m_size += fieldTypes[i]->m_size;
            }
            return t;
        }
    }

    public unsafe struct Var
    {
        public void* m_addr;
        public Type* m_type;

        public static long getPtr(Var* v) => (long)v->m_addr;

        public static Var* create(void* addr, Type* type)
        {
            Var* v = hkMemHeap.New<Var>();
            v->m_addr = addr;
            v->m_type = type;
            return v;
        }
    }

    public unsafe struct RecordVar
    {
        public void* m_addr;
        public Type* m_type;

        /// <summary>A zeroed object of a record type.</summary>
        public static RecordVar* create(Type* type) => (RecordVar*)Var.create(hkMemHeap.alloc(Math.Max(1, type->m_size)), type);
    }
}

namespace hkVdbReflect
{
    public unsafe struct Var
    {
        public void* m_addr;
        public hkReflect.Type* m_type;

        public static int countMemberVars(Var* v) => v->m_type->m_kind == (int)hkReflect.Kind.Record ? v->m_type->m_numFields : 0;

        /// <summary>Finds a member by name (the raw view also sees INTERNAL members); fills <paramref name="result"/>.</summary>
        public static bool findMember(Var* v, string name, bool raw, hkReflect.Var* result)
        {
            for (int i = 0; i < countMemberVars(v); i++)
            {
                hkReflect.Field* f = &v->m_type->m_fields[i];
                if ((!raw && (f->m_flags & hkReflect.Field.INTERNAL) != 0) || hkMemHeap.FromUtf8(f->m_name) != name) continue;
                result->m_addr = (byte*)v->m_addr + f->m_offset;
                result->m_type = f->m_type;
                return true;
            }
            return false;
        }

        /// <summary>Iterates a record's member variables (fits the 56 bytes 018_dist allocates for it).</summary>
        public struct _Iterator
        {
            public Var* m_var;
            public int m_index;
            public int m_raw;
            public hkReflect.Var m_current;
            public sbyte* m_currentName;

            public static _Iterator* __ctor(_Iterator* it, Var* v, bool raw)
            {
                it->m_var = v;
                it->m_index = -1;
                it->m_raw = raw ? 1 : 0;
                return it;
            }

            /// <summary>Moves to the next member visible in this view; false at the end.</summary>
            public static bool advance(_Iterator* it)
            {
                while (++it->m_index < countMemberVars(it->m_var))
                {
                    hkReflect.Field* f = &it->m_var->m_type->m_fields[it->m_index];
                    if (it->m_raw == 0 && (f->m_flags & hkReflect.Field.INTERNAL) != 0) continue;
                    it->m_current.m_addr = (byte*)it->m_var->m_addr + f->m_offset;
                    it->m_current.m_type = f->m_type;
                    it->m_currentName = f->m_name;
                    return true;
                }
                return false;
            }

            public static void __dtor(_Iterator* it)
            {
                it->m_var = null;
                it->m_currentName = null;
            }
        }
    }

    /// <summary>A record seen through the tweaker: 018_dist only casts record pointers to it.</summary>
    public struct Tweaker { }
}
