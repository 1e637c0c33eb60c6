/*
 * Managed helpers that work on native objects through raw pointers and fixed byte offsets:
 * pointer-slot lists, ordered trees, byte arrays, message records, and the module's start-up,
 * shut-down and exit-callback bookkeeping. The list helpers read begin and end indices from a data
 * block and walk its 4-byte slots from back to front, finishing each slot's object before the
 * block itself goes to aqj. The tree helpers recurse on left children and loop on right ones, both
 * when walking a tree to clean it and when deep-copying one node by node. apa keeps a load-failure
 * message in a GCHandle-backed holder that later stages overwrite, and it increments xf, which aow
 * and aox decrement, running aov only when it reaches zero. Exit callbacks go into a growable
 * unmanaged array whose bounds are stored encoded with EncodePointer and changed only while the
 * apq lock is held.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
    /// <summary>
    /// This two-pointer overload does no work; the one-argument extern delete is the one that frees
    /// memory.
    /// </summary>
    internal static void delete(void* target, void* placement)
    {
        return;
    }
    
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool xz(std.error_condition* condition, std.error_condition* _Right)
    {
        // Two conditions are equal only when both the category pointer at byte 4 and the int value
        // at byte 0 match; the category word is compared first, so differing categories give false
        // without the values being read.
        return *(int*)((byte*)condition + 4) == *(int*)((byte*)_Right + 4) && *(int*)condition == *(int*)_Right;
    }
    
    /// <summary>
    /// Fills the caller-supplied result in place, with the value in its first 4 bytes and the
    /// category pointer in the next 4, and returns that same pointer so the call can be nested.
    /// </summary>
    internal static std.error_condition* ya(std.error_category* category, std.error_condition* result, int _Errval)
    {
        *(int*)result = _Errval;
        *(std.error_category**)((byte*)result + 4) = category;
        return result;
    }
    
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool yb(std.error_category* category, std.error_code* _Code, int _Errval)
    {
        // True only if the code's category pointer at byte 4 is this category and its stored int
        // equals _Errval; a stored 2 against _Errval 2 under another category still gives false.
        return category == *(std.error_category**)((byte*)_Code + 4) && *(int*)_Code == _Errval;
    }
    
    internal static void yr(bc* self)
    {
        return;
    }
    
    [SpecialName]
    internal static QStringList* ys(QStringList* self, QStringList* other)
    {
        // zn receives both lists under the bd view at their unchanged addresses, and self is
        // returned so that assignments can be chained.
        zn((bd*)self, (bd*)other);
        return self;
    }
    
    internal static void yt(QStringList* self)
    {
        // The QStringList address is passed on unchanged, reinterpreted as bd; no field is read
        // here.
        aah((bd*)self);
        return;
    }
    
    internal static void yy(bf* self)
    {
        // Same address, reinterpreted as bo for zp; this method adds no work of its own.
        zp((bo*)self);
        return;
    }
    
    internal static void yz(bg* self)
    {
        zo((bn*)self);
        return;
    }
    
    internal static void zc(bh* self)
    {
        aap((bt*)self);
        return;
    }
    
    internal static void zk(bj* self)
    {
        zq((bp*)self);
        return;
    }
    
    /// <summary>
    /// Clears the words at bytes 16 and 20, runs zv with false and 0, then passes the C string and
    /// its measured length to zu, returning the same object.
    /// </summary>
    internal static std.az* zl(std.az* self, sbyte* _Ptr)
    {
        *(int*)((byte*)self + 16) = 0;
        *(int*)((byte*)self + 20) = 0;
        zv(self, false, 0u);
        uint length;
        // An empty string skips the scan and gives length 0, so the do-while below never starts on
        // a terminator.
        if (*_Ptr == 0)
        {
            length = 0;
        }
        else
        {
            // The scan begins one past the first character, which is already known to be non-zero,
            // and stops at the first zero byte.
            sbyte* end = _Ptr;
            do
            {
                end = end + 1;
            }
            while (*end != 0);
            // The length is the distance to the terminator, which is not counted: for "abc", end
            // stops at offset 3, giving 3.
            length = (uint)(end - _Ptr);
        }
        zu(self, _Ptr, length);
        return self;
    }
    
    internal static void zm(std.az* self)
    {
        // Same zv call as in zl, but with true in place of false.
        zv(self, true, 0u);
        return;
    }
    
    internal static void zw(bu* self)
    {
        return;
    }
    
    /// <summary>
    /// Runs aqi on the string, then frees its memory only if bit 0 of flags is set; with flags 0
    /// only aqi runs. The input pointer is returned either way, and after a freeing call it must
    /// not be dereferenced.
    /// </summary>
    internal static void* aax(QString* self, uint flags)
    {
        aqi(self);
        if ((flags & 1) != 0)
        {
            delete(self);
        }
        return self;
    }
    
    internal static void aaz(bw* self)
    {
        return;
    }
    
    internal static void abb(bx* self)
    {
        return;
    }
    
    internal static void abc(bz* self)
    {
        return;
    }
    
    internal static void abi(bd* list, QListData.Data* d)
    {
        // Slots start at byte 16 of the data block and are 4 bytes wide, with the begin index at
        // byte 8 and the end index at byte 12. For begin 2 and end 5, abk receives d+24 and d+36
        // and handles the slots for indices 4, 3 and 2.
        abk(list, (bd.Node*)((byte*)d + 16 + *(int*)((byte*)d + 8) * 4), (bd.Node*)((byte*)d + 16 + *(int*)((byte*)d + 12) * 4));
        // aqj runs only after every slot has been handled, because the slots live inside d.
        aqj(d);
    }
    
    internal static void abj(bd* list, bd.Node* n, QString* t)
    {
        // A null slot pointer makes the call a no-op; otherwise aqe runs on the slot itself with
        // t.
        if (n != null)
        {
            aqe((QString*)n, t);
        }
        return;
    }
    
    internal static void abk(bd* list, bd.Node* n)
    {
        // The slot's own bytes are treated as a string in place, unlike aci and ack, which follow
        // a pointer stored in the slot.
        aqi((QString*)n);
    }
    
    internal static void abo(bv* list, QListData.Data* d)
    {
        // Same begin and end slot arithmetic as abi, but the range goes to aci, which frees the
        // object each slot points to.
        aci(list, (bv.Node*)((byte*)d + 16 + *(int*)((byte*)d + 8) * 4), (bv.Node*)((byte*)d + 16 + *(int*)((byte*)d + 12) * 4));
        aqj(d);
    }
    
    internal static void abq(QHashData.Node* node)
    {
        // The string sits 8 bytes into the hash node; only that field gets aqi.
        aqi((QString*)((byte*)node + 8));
    }
    
    internal static void abr(QHashData.Node* node)
    {
    }
    
    internal static void abs(bq* list, QListData.Data* d)
    {
        // Same slot arithmetic as abi; ack finishes and frees each message the slots point to
        // before aqj receives the block.
        ack(list, (bq.Node*)((byte*)d + 16 + *(int*)((byte*)d + 8) * 4), (bq.Node*)((byte*)d + 16 + *(int*)((byte*)d + 12) * 4));
        aqj(d);
    }
    
    internal static void abt(QHashData.Node* node)
    {
        aqi((QString*)((byte*)node + 8));
    }
    
    internal static void abu(QHashData.Node* node)
    {
        // The whole node is passed to acf, reinterpreted as cc.
        acf((cc*)node);
    }
    
    internal static void abv(bt* list, QListData.Data* d)
    {
        // Same slot arithmetic as abi, with acl handling the range for the bt view.
        acl(list, (bt.Node*)((byte*)d + 16 + *(int*)((byte*)d + 8) * 4), (bt.Node*)((byte*)d + 16 + *(int*)((byte*)d + 12) * 4));
        aqj(d);
    }
    
    internal static void aby(bi* list, QListData.Data* d)
    {
        // Same slot arithmetic as abi, with acn handling the range for the bi view.
        acn(list, (bi.Node*)((byte*)d + 16 + *(int*)((byte*)d + 8) * 4), (bi.Node*)((byte*)d + 16 + *(int*)((byte*)d + 12) * 4));
        aqj(d);
    }
    
    internal static void aca(QListData.Data** _Left, QListData.Data** _Right)
    {
        // Exchanges the two data-block pointers through a temporary; neither block is read or
        // changed.
        QListData.Data* saved = *_Left;
        *_Left = *_Right;
        *_Right = saved;
    }
    
    internal static void* acb(TranslatorMessage.Reference* self, uint flags)
    {
        // Same deleting pattern as aax: aqi runs on the reference viewed as a string, and delete
        // runs only when bit 0 of flags is set.
        aqi((QString*)self);
        if ((flags & 1) != 0)
        {
            delete(self);
        }
        return self;
    }
    
    internal static void ace(TranslatorMessage.Reference* self)
    {
        // Does the same aqi call as acb but never frees the memory.
        aqi((QString*)self);
    }
    
    internal static void abk(bd* list, bd.Node* from, bd.Node* to)
    {
        // Walks the half-open range from the back: each pass first steps to back by 4 bytes and
        // then runs aqi on that slot, so the last slot is handled first and from last of all.
        // Equal pointers mean an empty range and nothing runs; from must not lie above to.
        if (from != to)
        {
            do
            {
                to = (bd.Node*)((byte*)to - 4);
                aqi((QString*)to);
            }
            while (to != from);
        }
    }
    
    /// <summary>
    /// Same back-to-front walk as abk, but each slot holds a pointer: the object it points to gets
    /// aqi and is then freed with delete.
    /// </summary>
    internal static void aci(bv* list, bv.Node* from, bv.Node* to)
    {
        if (from != to)
        {
            do
            {
                to = (bv.Node*)((byte*)to - 4);
                TranslatorMessage.Reference* reference = *(TranslatorMessage.Reference**)to;
                // Null slots are skipped; the slot values themselves are left as they were, and
                // the caller drops the block afterwards.
                if (reference != null)
                {
                    aqi((QString*)reference);
                    delete(reference);
                }
            }
            while (to != from);
        }
    }
    
    /// <summary>
    /// Back-to-front walk like aci; each non-null message gets acq before delete, so acq always
    /// runs on live memory.
    /// </summary>
    internal static void ack(bq* list, bq.Node* from, bq.Node* to)
    {
        if (from != to)
        {
            do
            {
                to = (bq.Node*)((byte*)to - 4);
                TranslatorMessage* message = *(TranslatorMessage**)to;
                if (message != null)
                {
                    acq(message);
                    delete(message);
                }
            }
            while (to != from);
        }
    }
    
    internal static void* acp(TranslatorMessage* self, uint flags)
    {
        // Deleting pattern as in aax, with acq as the cleanup step; bit 0 of flags decides whether
        // the memory is also freed.
        acq(self);
        if ((flags & 1) != 0)
        {
            delete(self);
        }
        return self;
    }
    
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool acv(QByteArray* a1, QByteArray* a2)
    {
        // Lengths are compared first, so arrays of different sizes fail without their data being
        // fetched.
        if (aso(a1) != aso(a2))
        {
            return false;
        }
        // Both sizes are equal here, so one count bounds the reads on either side; two empty
        // arrays return true without any byte being read.
        uint count = (uint)aso(a1);
        byte* right = (byte*)aqc(a2);
        byte* left = (byte*)aqc(a1);
        for (uint i = 0; i < count; i++)
        {
            // The first differing byte ends the comparison: "abc" against "abd" stops at index 2.
            if (left[i] != right[i])
            {
                return false;
            }
        }
        return true;
    }
    
    internal static QStringList* adc(QStringList* self, QStringList* other)
    {
        // Like ys, but the copy goes through aeo instead of zn.
        aeo((bd*)self, (bd*)other);
        return self;
    }
    
    internal static void ade(be* self)
    {
        // The be address is passed on unchanged as bd.
        aah((bd*)self);
        return;
    }
    
    /// <summary>
    /// Hashes the bytes up to the first zero with the shift-and-fold steps of the ELF hash: shift
    /// left by 4 and add the byte, then fold any top nibble back in and clear it. "A" gives 0x41,
    /// and "ab" gives 0x61*16 + 0x62 = 0x672.
    /// </summary>
    internal static uint adi(QByteArray* ba)
    {
        byte* p = (byte*)axc(ba);
        uint hash = 0u;
        // A null data pointer is handled like an empty string.
        if (p != null)
        {
            byte c = *p;
            while (c != 0)
            {
                hash = hash * 16 + c;
                p += 1;
                // The top four bits are shifted down by 24 and XORed in, then cleared below, so
                // the hash stays within 28 bits.
                uint high = hash & 0xF0000000u;
                if (high != 0)
                {
                    hash = hash ^ high >> 24;
                }
                hash = hash & ~high;
                c = *p;
            }
        }
        // Zero is replaced by 1, so null or empty input hashes to 1 and the result is never 0.
        if (hash == 0)
        {
            hash = 1;
        }
        return hash;
    }
    
    /// <summary>
    /// Strict less-than over the byte arrays at offsets 0, 4 and 8, in that order: the first pair
    /// that differs decides through qstrcmp &lt; 0, and when the first two pairs are equal the
    /// third comparison alone decides. Equal triples give false in both directions, which afn uses
    /// to detect an exact match.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool adj(ByteTranslatorMessage* self, ByteTranslatorMessage* m)
    {
        if (!acv((QByteArray*)self, (QByteArray*)m))
        {
            return qstrcmp((QByteArray*)self, (QByteArray*)m) < 0;
        }
        ByteTranslatorMessage* otherText = (ByteTranslatorMessage*)((byte*)m + 4);
        ByteTranslatorMessage* ownText = (ByteTranslatorMessage*)((byte*)self + 4);
        if (!acv((QByteArray*)ownText, (QByteArray*)otherText))
        {
            return qstrcmp((QByteArray*)ownText, (QByteArray*)otherText) < 0;
        }
        return qstrcmp((QByteArray*)((byte*)self + 8), (QByteArray*)((byte*)m + 8)) < 0;
    }
    
    /// <summary>
    /// Classifies how much two messages share. Different adm results give 0; otherwise the result
    /// is 1 if the arrays at offset 0 differ, 2 if only those at offset 4 differ, 3 if only those
    /// at offset 8 differ, and 4 if all three match.
    /// </summary>
    internal static f.Prefix adn(ByteTranslatorMessage* m1, ByteTranslatorMessage* m2)
    {
        if (adm(m1) != adm(m2))
        {
            return 0;
        }
        if (!acv((QByteArray*)m1, (QByteArray*)m2))
        {
            return (f.Prefix)1;
        }
        if (!acv((QByteArray*)((byte*)m1 + 4), (QByteArray*)((byte*)m2 + 4)))
        {
            return (f.Prefix)2;
        }
        if (acv((QByteArray*)((byte*)m1 + 8), (QByteArray*)((byte*)m2 + 8)))
        {
            return (f.Prefix)4;
        }
        return (f.Prefix)3;
    }
    
    /// <summary>
    /// Writes one message as tagged records: each byte tag goes through asy, and the stream it
    /// returns is handed to atn with the data. Every entry of the list at offset 12 goes out with
    /// tag 3, then up to two optional arrays, then the array at offset 0 with tag 7, and a lone
    /// byte 1 closes the record.
    /// </summary>
    internal static void ado(Releaser* releaser, ByteTranslatorMessage* msg, QDataStream* stream, TranslatorSaveMode strip, f.Prefix prefix)
    {
        int i = 0;
        // An empty list skips the do-while, which would otherwise run once with no entries.
        if (0 < aqk((QListData*)((byte*)msg + 12)))
        {
            do
            {
                atn(asy(stream, (byte)3), aep((bd*)((byte*)msg + 12), i));
                i = i + 1;
            }
            while (i < aqk((QListData*)((byte*)msg + 12)));
        }
        // With strip 0 every field is written; otherwise prefix decides what is left out.
        bool stripped = strip != 0;
        // The array at offset 8 is dropped only when stripping with prefix 2 or 3.
        if (!stripped || (prefix != (f.Prefix)2 && prefix != (f.Prefix)3))
        {
            atn(asy(stream, (byte)8), (QByteArray*)((byte*)msg + 8));
        }
        // The array at offset 4 is dropped only when stripping with prefix 2, so prefix 2 drops
        // both optional fields and prefix 3 drops only the one at offset 8.
        if (!stripped || prefix != (f.Prefix)2)
        {
            atn(asy(stream, (byte)6), (QByteArray*)((byte*)msg + 4));
        }
        // This array and the closing byte are written whatever strip and prefix are.
        atn(asy(stream, (byte)7), (QByteArray*)msg);
        asy(stream, (byte)1);
    }
    
    internal static void adr(ek* self)
    {
        aef((el*)self);
        return;
    }
    
    internal static uint adv(byte* data)
    {
        // Reads four bytes as a big-endian unsigned value regardless of host byte order: 00 00 01
        // 02 gives 258.
        return (uint)data[0] << 24 | (uint)data[1] << 16 | (uint)data[2] << 8 | data[3];
    }
    
    internal static void ady(em* self)
    {
        aam((bq*)self);
        return;
    }
    
    internal static void aea()
    {
        initQM();
    }
    
    internal static en* aei(er* map)
    {
        // With a non-null pointer at byte 12, the node pointer stored at byte 20 is returned;
        // otherwise the address of byte 8 inside the map itself.
        if (*(void**)((byte*)map + 12) != null)
        {
            return *(en**)((byte*)map + 20);
        }
        return (en*)((byte*)map + 8);
    }
    
    /// <summary>
    /// With a non-null root at byte 12, the tree is walked by aez and atd then receives the map,
    /// that root and 4; atc runs on the map on both paths, including an empty map.
    /// </summary>
    internal static void aej(er* map)
    {
        en* root = *(en**)((byte*)map + 12);
        if (root != null)
        {
            aez(root);
            atd((QMapDataBase*)map, *(QMapNodeBase**)((byte*)map + 12), 4);
        }
        atc((QMapDataBase*)map);
    }
    
    internal static eo* aek(es* map)
    {
        // Same choice as aei, applied to the es layout.
        if (*(void**)((byte*)map + 12) != null)
        {
            return *(eo**)((byte*)map + 20);
        }
        return (eo*)((byte*)map + 8);
    }
    
    /// <summary>
    /// Same teardown order as aej, walking the tree with afa.
    /// </summary>
    internal static void ael(es* map)
    {
        eo* root = *(eo**)((byte*)map + 12);
        if (root != null)
        {
            afa(root);
            atd((QMapDataBase*)map, *(QMapNodeBase**)((byte*)map + 12), 4);
        }
        atc((QMapDataBase*)map);
    }
    
    /// <summary>
    /// Same teardown order as aej, walking the tree with afb.
    /// </summary>
    internal static void aem(et* map)
    {
        ep* root = *(ep**)((byte*)map + 12);
        if (root != null)
        {
            afb(root);
            atd((QMapDataBase*)map, *(QMapNodeBase**)((byte*)map + 12), 4);
        }
        atc((QMapDataBase*)map);
    }
    
    /// <summary>
    /// Same teardown order as aej, walking the tree with afc.
    /// </summary>
    internal static void aen(eu* map)
    {
        eq* root = *(eq**)((byte*)map + 12);
        if (root != null)
        {
            afc(root);
            atd((QMapDataBase*)map, *(QMapNodeBase**)((byte*)map + 12), 4);
        }
        atc((QMapDataBase*)map);
    }
    
    /// <summary>
    /// Visits every node of a subtree: adt runs on the key at byte 12, the left child at byte 4 is
    /// handled by recursion, and the right child at byte 8 is handled by looping. Only left
    /// children add stack depth, so a tree that leans entirely right uses one frame.
    /// </summary>
    internal static void aez(en* node)
    {
        while (true)
        {
            // adt runs on the node before its child links are read.
            adt((ByteTranslatorMessage*)((byte*)node + 12));
            en* left = *(en**)((byte*)node + 4);
            if (left != null)
            {
                aez(left);
            }
            en* right = *(en**)((byte*)node + 8);
            if (right == null)
            {
                break;
            }
            node = right;
        }
    }
    
    /// <summary>
    /// Walks every node in the same left-recursive, right-iterative order as aez, with no per-node
    /// call.
    /// </summary>
    internal static void afa(eo* node)
    {
        while (true)
        {
            eo* left = *(eo**)((byte*)node + 4);
            if (left != null)
            {
                afa(left);
            }
            eo* right = *(eo**)((byte*)node + 8);
            if (right == null)
            {
                break;
            }
            node = right;
        }
    }
    
    internal static void afb(ep* node)
    {
        while (true)
        {
            // Each node's byte array at byte 12 gets aqb before the walk moves on to its children.
            aqb((QByteArray*)((byte*)node + 12));
            ep* left = *(ep**)((byte*)node + 4);
            if (left != null)
            {
                afb(left);
            }
            ep* right = *(ep**)((byte*)node + 8);
            if (right == null)
            {
                break;
            }
            node = right;
        }
    }
    
    internal static void afc(eq* node)
    {
        while (true)
        {
            // Here the byte array sits at byte 16 of the node, after the int that afy copies from
            // byte 12.
            aqb((QByteArray*)((byte*)node + 16));
            eq* left = *(eq**)((byte*)node + 4);
            if (left != null)
            {
                afc(left);
            }
            eq* right = *(eq**)((byte*)node + 8);
            if (right == null)
            {
                break;
            }
            node = right;
        }
    }
    
    internal static void* afd(ByteTranslatorMessage* self, uint flags)
    {
        // Deleting pattern as in aax, with adt as the cleanup step.
        adt(self);
        if ((flags & 1) != 0)
        {
            delete(self);
        }
        return self;
    }
    
    internal static void* afe(QByteArray* self, uint flags)
    {
        // Deleting pattern as in aax, with aqb as the cleanup step.
        aqb(self);
        if ((flags & 1) != 0)
        {
            delete(self);
        }
        return self;
    }
    
    /// <summary>
    /// Exact-match lookup: afv returns the first node whose key is not less than akey, and it
    /// matches only if akey is not less than it either. With keys 10, 20 and 30, searching 20
    /// returns the node for 20, while searching 15 finds 20 as the lower bound, sees 15 &lt; 20 and
    /// returns null. An empty map returns null.
    /// </summary>
    internal static en* afn(er* map, ByteTranslatorMessage* akey)
    {
        en* root = *(en**)((byte*)map + 12);
        if (root != null)
        {
            en* lower = afv(root, akey);
            if (lower != null && !adj(akey, (ByteTranslatorMessage*)((byte*)lower + 12)))
            {
                return lower;
            }
        }
        return null;
    }
    
    /// <summary>
    /// Deep-copies a subtree into map d. afi creates the copy from the key at byte 12 and the value
    /// at byte 28, aqq gives it the color aqp reads from the original, and each child is copied
    /// recursively, stored at the same offset and linked to the copy with aqr. Missing children are
    /// stored as null, and the returned copy's own parent link is set by the caller's aqr one level
    /// up.
    /// </summary>
    internal static en* afo(en* node, er* d)
    {
        en* copy = afi(d, (ByteTranslatorMessage*)((byte*)node + 12), (void**)((byte*)node + 28), null, false);
        aqq((QMapNodeBase*)copy, aqp((QMapNodeBase*)node));
        en* left = *(en**)((byte*)node + 4);
        if (left != null)
        {
            en* leftCopy = afo(left, d);
            *(en**)((byte*)copy + 4) = leftCopy;
            aqr((QMapNodeBase*)leftCopy, (QMapNodeBase*)copy);
        }
        else
        {
            *(en**)((byte*)copy + 4) = null;
        }
        en* right = *(en**)((byte*)node + 8);
        if (right != null)
        {
            en* rightCopy = afo(right, d);
            *(en**)((byte*)copy + 8) = rightCopy;
            aqr((QMapNodeBase*)rightCopy, (QMapNodeBase*)copy);
        }
        else
        {
            *(en**)((byte*)copy + 8) = null;
        }
        return copy;
    }
    
    internal static eo* afp(eo* node, es* d)
    {
        // Same copy as afo for eo nodes: afj creates each copy from the key at byte 12 and the
        // value at byte 20.
        eo* copy = afj(d, (Releaser.Offset*)((byte*)node + 12), (void**)((byte*)node + 20), null, false);
        aqq((QMapNodeBase*)copy, aqp((QMapNodeBase*)node));
        eo* left = *(eo**)((byte*)node + 4);
        if (left != null)
        {
            eo* leftCopy = afp(left, d);
            *(eo**)((byte*)copy + 4) = leftCopy;
            aqr((QMapNodeBase*)leftCopy, (QMapNodeBase*)copy);
        }
        else
        {
            *(eo**)((byte*)copy + 4) = null;
        }
        eo* right = *(eo**)((byte*)node + 8);
        if (right != null)
        {
            eo* rightCopy = afp(right, d);
            *(eo**)((byte*)copy + 8) = rightCopy;
            aqr((QMapNodeBase*)rightCopy, (QMapNodeBase*)copy);
        }
        else
        {
            *(eo**)((byte*)copy + 8) = null;
        }
        return copy;
    }
    
    /// <summary>
    /// Exact-match lookup like afn, with qstrcmp &lt; 0 as the order.
    /// </summary>
    internal static ep* afs(et* map, QByteArray* akey)
    {
        ep* root = *(ep**)((byte*)map + 12);
        if (root != null)
        {
            ep* lower = afx(root, akey);
            if (lower != null && !(qstrcmp(akey, (QByteArray*)((byte*)lower + 12)) < 0))
            {
                return lower;
            }
        }
        return null;
    }
    
    /// <summary>
    /// Lower-bound search: a node whose key is not less than key is remembered, and the search
    /// moves left to look for a smaller such key; otherwise it moves right. The result is the
    /// smallest key not less than the target, or null if every key is smaller. With root 20,
    /// children 10 and 30, and target 25, the walk goes right and returns 30.
    /// </summary>
    internal static en* afv(en* node, ByteTranslatorMessage* key)
    {
        en* current = node;
        en* lastNode = null;
        while (current != null)
        {
            if (!adj((ByteTranslatorMessage*)((byte*)current + 12), key))
            {
                lastNode = current;
                current = *(en**)((byte*)current + 4);
            }
            else
            {
                current = *(en**)((byte*)current + 8);
            }
        }
        return lastNode;
    }
    
    internal static ep* afw(ep* node, et* d)
    {
        // Same copy as afo for ep nodes: afu creates each copy from the byte-array key at byte 12
        // and the int at byte 16.
        ep* copy = afu(d, (QByteArray*)((byte*)node + 12), (int*)((byte*)node + 16), null, false);
        aqq((QMapNodeBase*)copy, aqp((QMapNodeBase*)node));
        ep* left = *(ep**)((byte*)node + 4);
        if (left != null)
        {
            ep* leftCopy = afw(left, d);
            *(ep**)((byte*)copy + 4) = leftCopy;
            aqr((QMapNodeBase*)leftCopy, (QMapNodeBase*)copy);
        }
        else
        {
            *(ep**)((byte*)copy + 4) = null;
        }
        ep* right = *(ep**)((byte*)node + 8);
        if (right != null)
        {
            ep* rightCopy = afw(right, d);
            *(ep**)((byte*)copy + 8) = rightCopy;
            aqr((QMapNodeBase*)rightCopy, (QMapNodeBase*)copy);
        }
        else
        {
            *(ep**)((byte*)copy + 8) = null;
        }
        return copy;
    }
    
    /// <summary>
    /// Same lower-bound walk as afv, ordered by qstrcmp &lt; 0 on the byte array at byte 12.
    /// </summary>
    internal static ep* afx(ep* node, QByteArray* key)
    {
        ep* current = node;
        ep* lastNode = null;
        while (current != null)
        {
            if (!(qstrcmp((QByteArray*)((byte*)current + 12), key) < 0))
            {
                lastNode = current;
                current = *(ep**)((byte*)current + 4);
            }
            else
            {
                current = *(ep**)((byte*)current + 8);
            }
        }
        return lastNode;
    }
    
    internal static eq* afy(eq* node, eu* d)
    {
        // Same copy as afo for eq nodes: afk creates each copy from the int at byte 12 and the
        // byte array at byte 16.
        eq* copy = afk(d, (int*)((byte*)node + 12), (QByteArray*)((byte*)node + 16), null, false);
        aqq((QMapNodeBase*)copy, aqp((QMapNodeBase*)node));
        eq* left = *(eq**)((byte*)node + 4);
        if (left != null)
        {
            eq* leftCopy = afy(left, d);
            *(eq**)((byte*)copy + 4) = leftCopy;
            aqr((QMapNodeBase*)leftCopy, (QMapNodeBase*)copy);
        }
        else
        {
            *(eq**)((byte*)copy + 4) = null;
        }
        eq* right = *(eq**)((byte*)node + 8);
        if (right != null)
        {
            eq* rightCopy = afy(right, d);
            *(eq**)((byte*)copy + 8) = rightCopy;
            aqr((QMapNodeBase*)rightCopy, (QMapNodeBase*)copy);
        }
        else
        {
            *(eq**)((byte*)copy + 8) = null;
        }
        return copy;
    }
    
    internal static void afz(er** _Left, er** _Right)
    {
        // Exchanges the two map pointers through a temporary.
        er* saved = *_Left;
        *_Left = *_Right;
        *_Right = saved;
    }
    
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool agg(TMMKey* key, TMMKey* o)
    {
        // The keys are equal only when all three strings at offsets 0, 4 and 8 compare equal
        // through acv; evaluation stops at the first mismatch.
        return acv((QString*)key, (QString*)o) && acv((QString*)((byte*)key + 4), (QString*)((byte*)o + 4)) && acv((QString*)((byte*)key + 8), (QString*)((byte*)o + 8));
    }
    
    internal static uint qHash(TMMKey* key)
    {
        // Each field is hashed with seed 0 and the results are combined by XOR, so keys holding
        // the same strings in swapped fields hash alike, and two equal fields cancel out; agg
        // still tells such keys apart.
        uint partial = qHash((QString*)((byte*)key + 8), 0u) ^ qHash((QString*)((byte*)key + 4), 0u);
        return qHash((QString*)key, 0u) ^ partial;
    }
    
    /// <summary>
    /// Inserts format into the list from agj, keeping entries that share the int at byte 16 ordered
    /// by the int at byte 20. The loop stops at the first entry with the same byte-16 value and a
    /// larger byte-20 value and inserts there through aii; if none qualifies, or the list is empty,
    /// aih appends. Because the test is strict, equal byte-20 values keep insertion order, and
    /// under one byte-16 value a list holding 5 and 10 receives a new 7 at index 1.
    /// </summary>
    internal static void agi(Translator.FileFormat* format)
    {
        bt* formats = agj();
        int i = 0;
        if (0 < aqk((QListData*)formats))
        {
            int* fileType = (int*)((byte*)format + 16);
            do
            {
                if (*fileType == *(int*)((byte*)aig(formats, i) + 16) && *(int*)((byte*)format + 20) < *(int*)((byte*)aig(formats, i) + 20))
                {
                    aii(formats, i, format);
                    return;
                }
                i = i + 1;
            }
            while (i < aqk((QListData*)formats));
        }
        aih(formats, format);
    }
    
    /// <summary>
    /// agx gives the message's index, with -1 meaning absent, and that case goes to ags. Otherwise
    /// agm runs while the slot still holds the old message, agp copies msg over it field by field,
    /// and agl then runs with the index and the new msg.
    /// </summary>
    internal static void ago(Translator* translator, TranslatorMessage* msg)
    {
        int index = agx(translator, msg);
        if (index == -1)
        {
            ags(translator, msg);
            return;
        }
        agm(translator, index);
        agp(aan((bq*)translator, index), msg);
        agl(translator, index, msg);
    }
    
    /// <summary>
    /// Field-wise copy: the strings at offsets 0 to 24, 32, 36 and 44 go through arw, the container
    /// at 28 through aht, the list at 40 through aeo and the one at 52 through ahv, while the ints
    /// at 48 and 56 and the byte at 60 are copied directly. self is returned for chaining.
    /// </summary>
    internal static TranslatorMessage* agp(TranslatorMessage* self, TranslatorMessage* other)
    {
        arw((QString*)self, (QString*)other);
        arw((QString*)((byte*)self + 4), (QString*)((byte*)other + 4));
        arw((QString*)((byte*)self + 8), (QString*)((byte*)other + 8));
        arw((QString*)((byte*)self + 12), (QString*)((byte*)other + 12));
        arw((QString*)((byte*)self + 16), (QString*)((byte*)other + 16));
        arw((QString*)((byte*)self + 20), (QString*)((byte*)other + 20));
        arw((QString*)((byte*)self + 24), (QString*)((byte*)other + 24));
        aht((bn*)((byte*)self + 28), (bn*)((byte*)other + 28));
        arw((QString*)((byte*)self + 32), (QString*)((byte*)other + 32));
        arw((QString*)((byte*)self + 36), (QString*)((byte*)other + 36));
        aeo((bd*)((byte*)self + 40), (bd*)((byte*)other + 40));
        arw((QString*)((byte*)self + 44), (QString*)((byte*)other + 44));
        *(int*)((byte*)self + 48) = *(int*)((byte*)other + 48);
        ahv((bv*)((byte*)self + 52), (bv*)((byte*)other + 52));
        *(int*)((byte*)self + 56) = *(int*)((byte*)other + 56);
        *((byte*)self + 60) = *((byte*)other + 60);
        return self;
    }
    
    /// <summary>
    /// Inserts msg at idx through ahz. While the byte flag at offset 24 is set, an insert at the
    /// very end (idx equal to the current count) first goes to agl with the index msg is about to
    /// take, before ahz runs; an insert anywhere else clears the flag, and this method never sets
    /// it again.
    /// </summary>
    internal static void agq(Translator* translator, int idx, TranslatorMessage* msg)
    {
        if (*((byte*)translator + 24) != 0)
        {
            if (idx == aqk((QListData*)translator))
            {
                agl(translator, idx, msg);
            }
            else
            {
                *((sbyte*)translator + 24) = 0;
            }
        }
        ahz((bq*)translator, idx, msg);
    }
    
    internal static void agr(Translator* translator, TranslatorMessage* msg)
    {
        // Appends by inserting at the current count, which is the case in which agq keeps its
        // flag.
        agq(translator, aqk((QListData*)translator), msg);
    }
    
    internal static void agy(fd* self)
    {
        // The fd address is passed on unchanged as bv.
        aal((bv*)self);
        return;
    }
    
    internal static void ahf(fg* self)
    {
        // The fg address is passed on unchanged as bp, as yz-style forwarders do.
        zq((bp*)self);
        return;
    }
    
    internal static void ahk(Translator* translator, QString* ba, QString* @var)
    {
        // Assigns var through arw to the string that ahu returns for ba from the container at
        // offset 20 of the translator.
        arw(ahu((bn*)((byte*)translator + 20), ba), @var);
    }
    
    /// <summary>
    /// Removes element i only when 0 &lt;= i &lt; count: aba runs on the list first, ack then
    /// finishes and frees the message in slot i, and atu drops the slot. Any other i, including a
    /// negative one or the count itself, leaves the list unchanged.
    /// </summary>
    internal static void aia(bq* list, int i)
    {
        if (i >= 0 && i < aqk((QListData*)list))
        {
            aba(list);
            ack(list, (bq.Node*)aqm((QListData*)list, i));
            atu((QListData*)list, i);
        }
    }
    
    /// <summary>
    /// The slot holds a pointer; its reference gets aqi and is then freed, while a null slot is
    /// ignored.
    /// </summary>
    internal static void aci(bv* list, bv.Node* n)
    {
        TranslatorMessage.Reference* reference = *(TranslatorMessage.Reference**)n;
        if (reference != null)
        {
            aqi((QString*)reference);
            delete(reference);
        }
    }
    
    /// <summary>
    /// Fills a new hash node from an existing one: the first word is zeroed and the hash at byte 4
    /// and the int at byte 8 are copied over. A null newNode returns without writing anything.
    /// </summary>
    internal static void aix(QHashData.Node* originalNode, void* newNode)
    {
        ce* target = (ce*)newNode;
        bool constructed = false;
        try
        {
            if (newNode == null)
            {
                constructed = true;
                return;
            }
            uint hash = (uint)(*(int*)((byte*)originalNode + 4));
            *(int*)newNode = 0;
            *(int*)((byte*)newNode + 4) = (int)hash;
            *(int*)((byte*)newNode + 8) = *(int*)((byte*)originalNode + 8);
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)target, newNode);
            }
        }
    }
    
    /// <summary>
    /// Single-slot form of ack: a non-null message gets acq and is then freed.
    /// </summary>
    internal static void ack(bq* list, bq.Node* n)
    {
        TranslatorMessage* message = *(TranslatorMessage**)n;
        if (message != null)
        {
            acq(message);
            delete(message);
        }
    }
    
    /// <summary>
    /// Allocates 24 bytes through the extern new, copy-constructs t into them with zd, and stores
    /// the result in the node slot; if new returns null, null is stored and zd never runs.
    /// </summary>
    internal static void ajh(bt* list, bt.Node* n, Translator.FileFormat* t)
    {
        Translator.FileFormat* copy;
        Translator.FileFormat* memory = (Translator.FileFormat*)@new(24u);
        if (memory != null)
        {
            copy = zd(memory, t);
        }
        else
        {
            copy = null;
        }
        *(Translator.FileFormat**)n = copy;
        return;
    }
    
    internal static void ajl(QHashData.Node* node)
    {
    }
    
    internal static void ajp(QHashData.Node* node)
    {
    }
    
    internal static void ajy(TranslatorMessage* message, QString* ba, QString* @var)
    {
        // Same assignment as ahk, but into the container at offset 28 of the message.
        arw(ahu((bn*)((byte*)message + 28), ba), @var);
    }
    
    internal static void amk(fo* self)
    {
        // The fo address is passed on unchanged as bd.
        aah((bd*)self);
        return;
    }
    
    internal static void aml(TSReader* reader)
    {
        // The TSReader address is passed to awc unchanged, viewed as QXmlStreamReader.
        awc((QXmlStreamReader*)reader);
    }
    
    internal static void amm()
    {
        initTS();
    }
    
    /// <summary>
    /// Moves _Val up a heap of 4-byte string slots starting at _First: while the hole is above _Top
    /// and awl(parent, _Val) is true, the parent is moved into the hole and the hole climbs to
    /// (hole - 1) / 2, and _Val is finally written into the hole. With _Hole 5 and _Top 0, the
    /// parents tried are 2 and then 0.
    /// </summary>
    internal static void ano(bd.iterator* _First, int _Hole, int _Top, QString* _Val, std.fk _Pred)
    {
        int parent = (_Hole - 1) / 2;
        if (_Top < _Hole)
        {
            while (awl((QString*)(*(byte**)_First + parent * 4), _Val))
            {
                byte* first = *(byte**)_First;
                axa((QString*)(first + _Hole * 4), (QString*)(first + parent * 4));
                _Hole = parent;
                parent = (parent - 1) / 2;
                // Stopping once the hole reaches _Top keeps the climb from passing the top of the
                // subtree.
                if (_Top >= _Hole)
                {
                    break;
                }
            }
        }
        axa((QString*)(*(byte**)_First + _Hole * 4), _Val);
    }
    
    /// <summary>
    /// Copies [_First, _Last) backward into the range that ends at _Dest: both end iterators step
    /// back 4 bytes before each axa assignment, so the last element is copied first and a
    /// destination that overlaps the source's tail still receives the right values. _Last and _Dest
    /// are updated in place, and result receives the final _Dest, which points at the first copied
    /// element.
    /// </summary>
    internal static bd.iterator* anq(bd.iterator* result, bd.iterator* _First, bd.iterator* _Last, bd.iterator* _Dest, std._Nonscalar_ptr_iterator_tag __unnamed003)
    {
        while (*(byte**)_First != *(byte**)_Last)
        {
            *(byte**)_Last = *(byte**)_Last - 4;
            QString* source = *(QString**)_Last;
            *(byte**)_Dest = *(byte**)_Dest - 4;
            axa(*(QString**)_Dest, source);
        }
        *(byte**)result = *(byte**)_Dest;
        return result;
    }
    
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ans()
    {
        // uint.MaxValue returns true at once; any other value returns true unless it is 0 or 1.
        if (__native_dllmain_reason == uint.MaxValue)
        {
            return true;
        }
        return __native_dllmain_reason != 1u && __native_dllmain_reason != 0u;
    }
    
    internal static void ant(System.Exception innerException, System.Exception nestedException)
    {
        // Always throws, bundling the failure that started the cleanup with the exception raised
        // during that cleanup, which may be null.
        throw new e.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }
    
    internal static void anu(string errorMessage)
    {
        // Always throws, so callers reach no code after it.
        throw new e.ModuleLoadException(errorMessage);
    }
    
    internal static void anu(string errorMessage, System.Exception innerException)
    {
        throw new e.ModuleLoadException(errorMessage, innerException);
    }
    
    internal static void anv(EventHandler handler)
    {
        // aor uses this to register aow, so aow runs when the module is uninitialized.
        e.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }
    
    [System.Security.SecuritySafeCritical()]
    internal static Guid anw(_GUID* guid)
    {
        byte* raw = (byte*)guid;
        // Builds a System.Guid from the Windows GUID layout: a 4-byte field, two 2-byte fields and
        // then eight single bytes, read in native byte order.
        Guid result = new Guid(*(uint*)raw, *(ushort*)(raw + 4), *(ushort*)(raw + 6), raw[8], raw[9], raw[10], raw[11], raw[12], raw[13], raw[14], raw[15]);
        return result;
    }
    
    [System.Security.SecuritySafeCritical()]
    internal static int anz(void* cookie)
    {
        GC.KeepAlive((object)int.MaxValue);
        return 0;
    }
    
    [System.Security.SecuritySafeCritical()]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool aoc()
    {
        // Because && binds tighter than ||, this is (aoa() && !xc) || (aob() && !xe && startup
        // state 0), and aob is called only when the first group is false.
        return aoa() && !xc || aob() && !xe && __native_startup_state == (__enative_startup_state)0;
    }
    
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool aod()
    {
        return xd;
    }
    
    internal static void aof()
    {
        // While wu is 0, aow skips its whole body.
        wu = 0;
        return;
    }
    
    internal static void aog()
    {
        // aow swaps wk to 1 so that its body runs once; after this reset a later aow call can run
        // it again.
        wk = 0;
        return;
    }
    
    internal static void aoh()
    {
        wp = false;
        return;
    }
    
    internal static void aoi()
    {
        wx = (e.Progress.State)0;
        return;
    }
    
    internal static void aoj()
    {
        ws = (e.Progress.State)0;
        return;
    }
    
    internal static void aok()
    {
        xa = (e.Progress.State)0;
        return;
    }
    
    internal static void aol()
    {
        wn = (e.Progress.State)0;
        return;
    }
    
    [System.Security.SecurityCritical()]
    internal static void aon(e.LanguageSupport* support)
    {
        // The stage text is stored in the holder before aoe runs, so if aoe fails, ape on the same
        // holder returns this text.
        apd((ft*)support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        aoe();
    }
    
    [System.Security.SecurityCritical()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static void aor(e.LanguageSupport* support)
    {
        // The text is set before registering aow, so a failure during registration is reported
        // with it.
        apd((ft*)support, "The C++ module failed to load during registration for the unload events.\n");
        anv(new EventHandler(aow));
    }
    
    [System.Security.SecurityCritical()]
    internal static void aot()
    {
        _app_exit_callback();
        return;
    }
    
    /// <summary>
    /// Runs _exit_callback and clears xc; _cexit runs only while xi is set, which also resets
    /// __native_startup_state to 0 and clears xi, so a second call skips _cexit. xe is cleared on
    /// both paths and the result is always 0.
    /// </summary>
    [System.Security.SecurityCritical()]
    internal static int aou(void* cookie)
    {
        _exit_callback();
        xc = false;
        if (xi)
        {
            _cexit();
            __native_startup_state = (__enative_startup_state)0;
            xi = false;
        }
        xe = false;
        return 0;
    }
    
    [System.Runtime.ConstrainedExecution.PrePrepareMethodAttribute()]
    [System.Runtime.ConstrainedExecution.ReliabilityContractAttribute(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Security.SecurityCritical()]
    internal static void aow(object source, System.EventArgs arguments)
    {
        // The body runs only while wu is nonzero, and only for the caller that swaps wk from 0 to
        // 1, so concurrent or repeated events run it once.
        if (wu != 0 && System.Threading.Interlocked.Exchange(ref wk, 1) == 0)
        {
            // The zero test uses Decrement's return value rather than a later read of xf, so
            // exactly one caller sees the count reach zero.
            bool lastUser = System.Threading.Interlocked.Decrement(ref xf) == 0;
            aot();
            if (lastUser)
            {
                aov();
            }
        }
        return;
    }
    
    /// <summary>
    /// Failure-path version of aow's body without the wk and wu checks: it decrements xf, runs aot
    /// and, for the last user, aov. Any exception from this cleanup is rethrown through ant
    /// together with innerException, and a non-Exception throw is passed to ant as null.
    /// </summary>
    [System.Runtime.ConstrainedExecution.ReliabilityContractAttribute(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Security.SecurityCritical()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static void aox(e.LanguageSupport* support, System.Exception innerException)
    {
        try
        {
            bool lastUser = System.Threading.Interlocked.Decrement(ref xf) == 0;
            aot();
            if (lastUser)
            {
                aov();
            }
        }
        catch (System.Exception nested)
        {
            ant(innerException, nested);
        }
        catch
        {
            ant(innerException, (System.Exception)null);
        }
    }
    
    [System.Security.SecurityCritical()]
    internal static e.LanguageSupport* aoy(e.LanguageSupport* support)
    {
        // Sets up the holder's GCHandle before the holder is returned for use by apd and ape.
        apb((ft*)support);
        return support;
    }
    
    [System.Security.SecurityCritical()]
    internal static void aoz(e.LanguageSupport* support)
    {
        // After this the holder's handle is freed, so ape and apd must not be called on it.
        apc((ft*)support);
    }
    
    /// <summary>
    /// Runs module start-up with a failure message ready: the holder gets a default text, xf is
    /// incremented, and aos does the work. The increment sits in the finally of an empty try under
    /// PrepareConstrainedRegions, so a thread abort cannot interrupt it, and registered records
    /// that it happened. On failure, aox undoes the increment only if it happened, and a
    /// ModuleLoadException is then thrown carrying the holder's current text, which stages such as
    /// aon and aor overwrite.
    /// </summary>
    [System.Security.SecurityCritical()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.ConstrainedExecution.ReliabilityContractAttribute(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    internal static void apa(e.LanguageSupport* support)
    {
        bool registered = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            apd((ft*)support, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                System.Threading.Interlocked.Increment(ref xf);
                registered = true;
            }
            aos(support);
        }
        catch (System.Exception failure)
        {
            if (registered)
            {
                aox(support, failure);
            }
            anu(ape((ft*)support), failure);
        }
        catch
        {
            if (registered)
            {
                aox(support, (System.Exception)null);
            }
            anu(ape((ft*)support), (System.Exception)null);
        }
    }
    
    [System.Security.SecuritySafeCritical()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static ft* apb(ft* holder)
    {
        // The handle starts with no target, and its raw pointer is kept in the holder's first
        // word; apd, ape and apc rebuild the handle from that word, so apb must run first.
        System.IntPtr handle = (System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc((object)null);
        *(void**)holder = handle.ToPointer();
        return holder;
    }
    
    [System.Security.SecurityCritical()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static void apc(ft* holder)
    {
        System.IntPtr pointer = new System.IntPtr(*(void**)holder);
        System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)pointer;
        // The handle is freed and then the word is nulled, so the holder stops referring to the
        // freed handle.
        handle.Free();
        *(void**)holder = null;
        return;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Security.SecurityCritical()]
    internal static ft* apd(ft* holder, string t)
    {
        System.IntPtr pointer = new System.IntPtr(*(void**)holder);
        System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)pointer;
        // Replaces the target with t and returns the holder so calls can be chained.
        handle.Target = t;
        return holder;
    }
    
    [System.Security.SecuritySafeCritical()]
    internal static string ape(ft* holder)
    {
        System.IntPtr pointer = new System.IntPtr(*(void**)holder);
        System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)pointer;
        // Returns the current target string; before any apd call this is null.
        return (string)handle.Target;
    }
    
    [System.Security.SecurityCritical()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static System.ValueType apg()
    {
        // A null xp gives null; otherwise the GCHandle is rebuilt from xp and returned boxed as a
        // ValueType.
        if (xp != null)
        {
            System.IntPtr pointer = new System.IntPtr(xp);
            return (System.ValueType)System.Runtime.InteropServices.GCHandle.FromIntPtr(pointer);
        }
        return null;
    }
    
    [System.Security.SecurityCritical()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static void aph(object value)
    {
        // xp is cleared before value is passed to api.
        xp = null;
        api(value);
    }
    
    [System.Security.SecuritySafeCritical()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool apl()
    {
        return apj() != null;
    }
    
    [System.Security.SecurityCritical()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static void apm()
    {
        // The first call, when apj yields no object, creates one through aph and restarts xq at 0;
        // every call then adds one, so two calls in a row with the object present leave xq at 2.
        if (!apl())
        {
            aph(new object());
            xq = 0;
        }
        xq = xq + 1;
    }
    
    [System.Security.SecurityCritical()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static void apn()
    {
        // Undoes one apm; apk runs only when the count drops exactly to 0.
        xq = xq - 1;
        if (xq == 0)
        {
            apk();
        }
        return;
    }
    
    [System.Security.SecurityCritical()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static void apo()
    {
        // Pairs with app on the same object from apj, as apq and apr do.
        System.Threading.Monitor.Enter(apj());
    }
    
    [System.Security.SecurityCritical()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static void app()
    {
        System.Threading.Monitor.Exit(apj());
    }
    
    [System.Security.SecurityCritical()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool apq()
    {
        // The lock is taken only when the object exists, and the result tells the caller whether
        // work may proceed under it.
        bool locked = false;
        if (apl())
        {
            apo();
            locked = true;
        }
        return locked;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Security.SecurityCritical()]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool apr()
    {
        // Monitor.Exit throws if the calling thread does not hold the lock, so this must follow a
        // successful apq.
        bool released = false;
        if (apl())
        {
            app();
            released = true;
        }
        return released;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Security.SecurityCritical()]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool aps()
    {
        // Adds a user through apm and reports whether the lock object now exists.
        apm();
        return apl();
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Security.SecurityCritical()]
    internal static void apt()
    {
        apn();
    }
    
    /// <summary>
    /// Appends func to an exit list held in an unmanaged array of 4-byte entries whose begin and
    /// end pointers are stored encoded. Under the apq lock it decodes both bounds, grows the array
    /// when it is full, writes func at the end and stores both bounds back encoded. It returns 0
    /// only when func was stored; a null func, a missing lock object or an out-of-memory failure
    /// gives -1 and leaves the stored bounds unchanged.
    /// </summary>
    [System.Security.SecurityCritical()]
    internal static int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, delegate*<void>** __ponexitend_e, delegate*<void>** __ponexitbegin_e)
    {
        delegate*<void> registered = null;
        if (func == null)
        {
            return -1;
        }
        if (apq())
        {
            try
            {
                try
                {
                    delegate*<void>* begin = (delegate*<void>*)DecodePointer(*__ponexitbegin_e);
                    delegate*<void>* end = (delegate*<void>*)DecodePointer(*__ponexitend_e);
                    // used is in bytes; shifting it right by 2 gives the entry count, so 128 bytes
                    // are 32 entries.
                    int used = (int)((byte*)end - (byte*)begin);
                    // The array grows once the count reaches the recorded size: with size 32, 32
                    // entries grow it because 31 < 32, while 31 entries leave room for the new one
                    // in the last slot.
                    if (*__pexit_list_size - 1 < (uint)(used >> 2))
                    {
                        try
                        {
                            // The new byte size adds at most 2048 bytes, matching at most 512
                            // added entries: size 32 grows from 128 to 256 bytes and from 32 to 64
                            // entries, while size 1000 grows by exactly 512 entries to 6048 bytes.
                            uint bytes = *__pexit_list_size * 4;
                            uint increase;
                            if (bytes < 2048)
                            {
                                increase = bytes;
                            }
                            else
                            {
                                increase = 2048;
                            }
                            // ReAllocHGlobal may move the block, so end is rebuilt from the new
                            // base plus the saved byte offset instead of being reused.
                            System.IntPtr grown = System.Runtime.InteropServices.Marshal.ReAllocHGlobal(new System.IntPtr((void*)begin), new System.IntPtr((int)(bytes + increase)));
                            end = (delegate*<void>*)((byte*)grown.ToPointer() + used);
                            begin = (delegate*<void>*)grown.ToPointer();
                            uint size = *__pexit_list_size;
                            uint extra;
                            if (512 < size)
                            {
                                extra = 512;
                            }
                            else
                            {
                                extra = size;
                            }
                            *__pexit_list_size = size + extra;
                        }
                        catch (System.OutOfMemoryException)
                        {
                            // After OutOfMemory, a smaller reallocation of two more slots is tried
                            // before giving up.
                            System.IntPtr grown = System.Runtime.InteropServices.Marshal.ReAllocHGlobal(new System.IntPtr((void*)begin), new System.IntPtr((int)(*__pexit_list_size * 4 + 8)));
                            end = (delegate*<void>*)((byte*)grown.ToPointer() + used);
                            begin = (delegate*<void>*)grown.ToPointer();
                            *__pexit_list_size = *__pexit_list_size + 2;
                        }
                    }
                    *end = func;
                    end = end + 1;
                    // registered is set only after the write, so the return value shows whether
                    // func actually landed in the list.
                    registered = func;
                    *__ponexitbegin_e = (delegate*<void>*)EncodePointer((void*)begin);
                    *__ponexitend_e = (delegate*<void>*)EncodePointer((void*)end);
                }
                catch (System.OutOfMemoryException)
                {
                }
            }
            finally
            {
                // The lock is released in finally, so it is dropped on success, on a caught
                // out-of-memory failure and on any other exception.
                apr();
            }
            if (registered != null)
            {
                return 0;
            }
        }
        return -1;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Security.SecurityCritical()]
    internal static int _initatexit_m()
    {
        // When aps reports the lock object, 128 bytes are allocated, room for 32 four-byte
        // entries; both xn and xo receive the same encoded start, so the list begins empty, xm is
        // set to 32 and 1 is returned. Otherwise nothing is allocated and 0 is returned.
        int result = 0;
        if (aps())
        {
            System.IntPtr memory = System.Runtime.InteropServices.Marshal.AllocHGlobal(128);
            xn = (delegate*<void>*)EncodePointer(memory.ToPointer());
            xo = xn;
            xm = 32u;
            result = 1;
        }
        return result;
    }
    
    [System.Security.SecurityCritical()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static int _initatexit_app_domain()
    {
        // Same setup for the app-domain list, but 1 is returned even when aps fails and nothing is
        // allocated.
        if (aps())
        {
            System.IntPtr memory = System.Runtime.InteropServices.Marshal.AllocHGlobal(128);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(memory.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32;
        }
        return 1;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static System.ModuleHandle apu()
    {
        // Handle of the module that defines e.ThisModule, which apv uses to resolve tokens.
        return typeof(e.ThisModule).Module.ModuleHandle;
    }
    
    [System.Security.SecurityCritical()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal static delegate*<void*> apv(delegate*<void*> methodToken)
    {
        // The pointer value is treated as a metadata method token and resolved within this module,
        // and the entry point from GetFunctionPointer is returned as a callable pointer.
        System.ModuleHandle module = apu();
        System.RuntimeMethodHandle method = module.ResolveMethodHandle((int)methodToken);
        System.IntPtr pointer = method.GetFunctionPointer();
        return (delegate*<void*>)pointer.ToPointer();
    }
}
